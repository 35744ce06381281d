/// <summary>
/// Lobby metadata key strings, each identical to its constant name, e.g. Realm.
/// </summary>
public static class SteamLobbyData{

    public const string CloudRegionCode = "CloudRegionCode";
    public const string RoomName = "RoomName";
    public const string Realm = "Realm";
    public const string GameMode = "GameMode";
    public const string MinimumLevel = "MinimumLevel";
    public const string Password = "Password";
}
