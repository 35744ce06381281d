/// <summary>
/// Internally used only. Not for public API. See Photon3Unity3D.MatchMakingMode.
/// </summary>
public enum MatchmakingMode : byte
{
    /// <summary>Uses a fill up strategy to fill one room after the other.</summary>
    FillRoom = 0,

    /// <summary>Distributes the players in each room more evenly. Still m,ay leave some rooms empty.</summary>
    SerialMatching = 1,

    /// <summary>This mode forces an even spread over existing rooms.</summary>
    RandomMatching = 2,
}
