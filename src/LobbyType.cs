/// <summary>
/// Types of lobbies that define how rooms are listed and matched.
/// </summary>
public enum LobbyType : byte
{
    /// <summary>Standard lobby type.</summary>
    Default = 0,

    /// <summary>Lobby that supports SQL-like filtering of rooms.</summary>
    SqlLobby = 2,

    /// <summary>Lobby for asynchronous random matchmaking.</summary>
    AsyncRandomLobby = 3
}
