// Stand-in for PUN's RoomInfo (a lobby list entry) and Room (the room the client is in, kept by the in-process server).
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>A room as the lobby lists it: its custom properties are those listed for the lobby.</summary>
public class RoomInfo
{
    protected string nameField;
    protected byte maxPlayersField;
    protected bool openField = true;
    protected bool visibleField = true;
    protected Hashtable customPropertiesField = new Hashtable();
    private int playerCountField;

    protected RoomInfo(string roomName)
    {
        nameField = roomName;
    }

    public string Name
    {
        get { return nameField; }
    }

    public virtual int PlayerCount
    {
        get { return playerCountField; }
    }

    public byte MaxPlayers
    {
        get { return maxPlayersField; }
    }

    public bool IsOpen
    {
        get { return openField; }
    }

    public bool IsVisible
    {
        get { return visibleField; }
    }

    public Hashtable CustomProperties
    {
        get { return customPropertiesField; }
    }

    internal static RoomInfo ListEntry(Room room)
    {
        var info = new RoomInfo(room.Name);
        info.maxPlayersField = room.maxPlayersField;
        info.openField = room.IsOpen;
        info.visibleField = room.IsVisible;
        info.playerCountField = room.PlayerCount;
        foreach (string key in room.propertiesListedInLobby)
        {
            object value = room.CustomProperties[key];
            if (value != null)
                info.customPropertiesField[key] = value;
        }
        return info;
    }

    public override string ToString()
    {
        return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + "," + (IsOpen ? "open" : "closed") + " " + MaxPlayers + "/" + PlayerCount + " players.";
    }
}

/// <summary>A room on the in-process server: its players, master client, properties and buffered RPCs.</summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly List<PhotonServer.BufferedRpc> bufferedRpcs = new List<PhotonServer.BufferedRpc>();
    internal string[] propertiesListedInLobby;
    internal CloudRegionCode region;
    internal TypedLobby lobby;
    internal bool isOffline;
    internal int masterClientId;
    private int lastActorNumber;

    internal Room(string roomName, RoomOptions options, CloudRegionCode region, TypedLobby lobby, bool isOffline) : base(roomName)
    {
        options = options ?? new RoomOptions();
        maxPlayersField = options.MaxPlayers;
        openField = options.IsOpen;
        visibleField = options.IsVisible;
        if (options.CustomRoomProperties != null)
            PhotonProperties.Merge(customPropertiesField, PhotonProperties.StringKeys(options.CustomRoomProperties));
        propertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        this.region = region;
        this.lobby = lobby ?? TypedLobby.Default;
        this.isOffline = isOffline;
    }

    public override int PlayerCount
    {
        get { return players.Count; }
    }

    public new int MaxPlayers
    {
        get { return maxPlayersField; }
        set
        {
            maxPlayersField = (byte)value;
            PhotonServer.MarkRoomListDirty();
        }
    }

    public new bool IsOpen
    {
        get { return openField; }
        set
        {
            openField = value;
            PhotonServer.MarkRoomListDirty();
        }
    }

    public new bool IsVisible
    {
        get { return visibleField; }
        set
        {
            visibleField = value;
            PhotonServer.MarkRoomListDirty();
        }
    }

    /// <summary>
    /// Merges the string keys into the room's properties (a null value removes the key) and tells every
    /// MonoBehaviour through OnPhotonCustomRoomPropertiesChanged(changedProperties).
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null)
            return;

        Hashtable changed = PhotonProperties.StringKeys(propertiesToSet);
        PhotonProperties.Merge(customPropertiesField, changed);

        if (!isOffline)
            PhotonServer.MarkRoomListDirty();

        PhotonNetwork.Enqueue(() => PhotonMessages.Broadcast("OnPhotonCustomRoomPropertiesChanged", changed));
    }

    internal bool IsFull
    {
        get { return maxPlayersField != 0 && players.Count >= maxPlayersField; }
    }

    /// <summary>Gives the player the next actor number; the first player becomes master client.</summary>
    internal void AddPlayer(PhotonPlayer player)
    {
        player.actorID = ++lastActorNumber;
        player.room = this;
        players.Add(player);
        if (masterClientId == 0)
            masterClientId = player.actorID;
    }

    /// <summary>Removes the player and its buffered RPCs; returns true when the master client changed to another player.</summary>
    internal bool RemovePlayer(PhotonPlayer player)
    {
        players.Remove(player);
        player.room = null;
        bufferedRpcs.RemoveAll(rpc => rpc.SenderId == player.actorID);
        if (masterClientId != player.actorID)
            return false;

        masterClientId = 0;
        foreach (PhotonPlayer other in players)
        {
            if (masterClientId == 0 || other.actorID < masterClientId)
                masterClientId = other.actorID;
        }
        return masterClientId != 0;
    }

    internal PhotonPlayer FindPlayer(int actorNumber)
    {
        return players.Find(p => p.actorID == actorNumber);
    }
}
