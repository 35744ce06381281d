/// <summary>
/// Availble server (types) for internal connections of PUN. Used in the states PhotonNetworkingState.ConnectingToMasterserver, .ConnectedToMaster, .DisconnectingFromMasterserver, ConnectingToGameserver, ConnectedToGamserver, etc.
/// </summary>
public enum ServerConnection
{
    /// <summary>The Master Server of Photon. It's address might be a domain name (cloud) or IP (local onPremise server).</summary>
    MasterServer,

    /// <summary>The Game Server of Photon. It's address is working like a token to find the same Game Server again and get into that game (or room).</summary>
    GameServer,

    /// <summary>The Photon Cloud NameServer for the regional Master Servers. This is usually managed internally by PUN and not of your concern.</summary>
    NameServer
};
