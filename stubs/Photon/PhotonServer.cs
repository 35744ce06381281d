// Stand-in for the Photon Cloud: the in-process room server (rooms per region, lobby lists, buffered RPCs), with stand-in-only calls for a second player, for the host and the tests.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public static class PhotonServer
{
    /// <summary>The region ConnectUsingSettings connects to.</summary>
    internal const CloudRegionCode SettingsRegion = CloudRegionCode.eu;

    private static readonly List<Room> rooms = new List<Room>();

    static PhotonServer()
    {
        PhotonNetwork.EnsureHooked();
    }

    /// <summary>An RPC kept in the room for players who join later.</summary>
    public class BufferedRpc
    {
        public readonly int SenderId;
        public readonly int ViewId;
        public readonly string MethodName;
        public readonly object[] Parameters;

        internal BufferedRpc(int senderId, int viewId, string methodName, object[] parameters)
        {
            SenderId = senderId;
            ViewId = viewId;
            MethodName = methodName;
            Parameters = parameters;
        }
    }

    // ---- stand-in-only calls ----

    /// <summary>
    /// Stand-in only: a remote player joins the room the local player is in (or the given room), with its nickname and
    /// custom properties. The local client gets OnPhotonPlayerConnected on the next frame.
    /// </summary>
    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable properties = null, Room room = null)
    {
        Room target = room ?? PhotonNetwork.room;
        if (target == null)
            throw new InvalidOperationException("AddRemotePlayer: the local player is not in a room.");
        if (target.IsFull || !target.IsOpen)
            throw new InvalidOperationException("AddRemotePlayer: room '" + target.Name + "' is full or closed.");

        var player = new PhotonPlayer(false, -1, nickName);
        if (properties != null)
            PhotonProperties.Merge(player.CustomProperties, PhotonProperties.StringKeys(properties));
        target.AddPlayer(player);
        MarkRoomListDirty();

        if (target == PhotonNetwork.room)
            PhotonNetwork.Enqueue(() => PhotonMessages.Broadcast("OnPhotonPlayerConnected", player));
        return player;
    }

    /// <summary>
    /// Stand-in only: a remote player leaves its room; its buffered RPCs go. If it was master client the player with the
    /// lowest actor number takes over. The local client gets OnMasterClientSwitched (if so), then OnPhotonPlayerDisconnected.
    /// </summary>
    public static void RemovePlayer(PhotonPlayer player)
    {
        if (player.IsLocal)
            throw new InvalidOperationException("RemovePlayer: the local player leaves with PhotonNetwork.LeaveRoom().");
        Room room = player.room;
        if (room == null)
            return;

        bool localInRoom = room == PhotonNetwork.room;
        bool masterSwitched = room.RemovePlayer(player);
        RemoveIfEmpty(room);
        MarkRoomListDirty();

        if (!localInRoom)
            return;
        PhotonPlayer newMaster = masterSwitched ? room.FindPlayer(room.masterClientId) : null;
        PhotonNetwork.Enqueue(() =>
        {
            if (newMaster != null)
                PhotonMessages.Broadcast("OnMasterClientSwitched", newMaster);
            PhotonMessages.Broadcast("OnPhotonPlayerDisconnected", player);
        });
    }

    /// <summary>
    /// Stand-in only: a remote player creates a room (and is its master client) in the region the local client is
    /// connected to (or the given one, or the settings region), listed in the default lobby.
    /// </summary>
    public static Room CreateRemoteRoom(string roomName, RoomOptions options, string ownerNickName = "Host", Hashtable ownerProperties = null, CloudRegionCode region = CloudRegionCode.none)
    {
        if (region == CloudRegionCode.none)
            region = PhotonNetwork.CloudRegion != CloudRegionCode.none ? PhotonNetwork.CloudRegion : SettingsRegion;
        if (FindRoom(region, roomName) != null)
            throw new InvalidOperationException("CreateRemoteRoom: a room named '" + roomName + "' exists.");

        Room room = AddRoom(roomName, options, region, null);
        AddRemotePlayer(ownerNickName, ownerProperties, room);
        return room;
    }

    /// <summary>
    /// Stand-in only: a remote player sends an RPC from its client. A buffered target keeps it in the room; the local
    /// client, if in that room and targeted, runs it on the next frame.
    /// </summary>
    public static void SendRpc(PhotonPlayer sender, PhotonView view, string methodName, PhotonTargets target, params object[] parameters)
    {
        Room room = sender.room;
        object[] arguments = parameters ?? new object[0];
        if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer)
            room.bufferedRpcs.Add(new BufferedRpc(sender.ID, view.viewID, methodName, arguments));
        if (room == PhotonNetwork.room && (target != PhotonTargets.MasterClient || PhotonNetwork.isMasterClient))
            PhotonNetwork.Enqueue(() => PhotonMessages.ExecuteRpc(view, methodName, arguments, sender, false));
    }

    /// <summary>
    /// Stand-in only: a remote player's client writes the state of a view it controls; the local copy of the view reads
    /// those values in OnPhotonSerializeView on the next frame, if the local client is in that room.
    /// </summary>
    public static void SendSerialize(PhotonPlayer sender, PhotonView view, params object[] values)
    {
        if (sender.room == PhotonNetwork.room)
            PhotonNetwork.Enqueue(() => PhotonMessages.Serialize(view, new PhotonStream(false, values), new PhotonMessageInfo(sender, PhotonNetwork.ServerTimestamp, view)));
    }

    /// <summary>Stand-in only: the RPCs the room keeps for players who join later.</summary>
    public static IList<BufferedRpc> GetBufferedRpcs(Room room)
    {
        return room.bufferedRpcs.AsReadOnly();
    }

    /// <summary>Stand-in only: the players of the room, in the order they joined.</summary>
    public static IList<PhotonPlayer> GetPlayers(Room room)
    {
        return room.players.AsReadOnly();
    }

    /// <summary>Stand-in only: no rooms, and a fresh disconnected client (also on Engine.WorldReset).</summary>
    public static void Reset()
    {
        rooms.Clear();
        PhotonNetwork.Clear();
    }

    // ---- the server's side of the client's operations ----

    internal static Room AddRoom(string roomName, RoomOptions options, CloudRegionCode region, TypedLobby lobby)
    {
        var room = new Room(roomName, options, region, lobby, false);
        rooms.Add(room);
        MarkRoomListDirty();
        return room;
    }

    internal static Room FindRoom(CloudRegionCode region, string roomName)
    {
        return rooms.Find(r => r.region == region && r.Name == roomName);
    }

    internal static void RemoveIfEmpty(Room room)
    {
        if (room.PlayerCount == 0)
            rooms.Remove(room);
    }

    /// <summary>The visible rooms of the region and lobby, as the lobby lists them.</summary>
    internal static RoomInfo[] ListRooms(CloudRegionCode region, TypedLobby lobby)
    {
        var list = new List<RoomInfo>();
        foreach (Room room in rooms)
        {
            if (room.region == region && InLobby(room, lobby) && room.IsVisible)
                list.Add(RoomInfo.ListEntry(room));
        }
        return list.ToArray();
    }

    private static bool InLobby(Room room, TypedLobby lobby)
    {
        return room.lobby.Name == lobby.Name && room.lobby.Type == lobby.Type;
    }

    /// <summary>The lobby's room list changed; clients in the lobby get it on the next frame.</summary>
    internal static void MarkRoomListDirty()
    {
        PhotonNetwork.roomListDirty = true;
    }
}
