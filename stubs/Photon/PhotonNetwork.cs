// Stand-in for PUN classic's PhotonNetwork: the client API over the in-process room server; replies and callbacks arrive from the frame loop (Engine.Updated).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    /// <summary>Where the client is: each operation moves it and its reply (next frame) moves it on.</summary>
    private enum Phase { Disconnected, Connecting, OnMaster, Joining, InRoom, Leaving, Disconnecting }

    private static Phase phase;
    private static bool isOfflineMode;
    private static Room currentRoom;
    private static Room offlineRoom;
    private static bool inLobby;
    private static CloudRegionCode region;
    private static PhotonPlayer localPlayer;
    private static RoomInfo[] roomList;
    internal static bool roomListDirty;

    private static readonly List<Action> incoming = new List<Action>();
    private static bool pausedForLevelLoad;

    private static int lastUsedViewSubId;
    private static int lastUsedViewSubIdStatic;
    private static readonly List<GameObject> instantiated = new List<GameObject>();

    private static double serverTime;
    private static float serializeElapsed;

    static PhotonNetwork()
    {
        Clear();
        Engine.Updated += OnFrame;
        Engine.WorldReset += PhotonServer.Reset;
    }

    /// <summary>Back to a fresh client: disconnected, no room, a new local player, default settings.</summary>
    internal static void Clear()
    {
        phase = Phase.Disconnected;
        isOfflineMode = false;
        currentRoom = null;
        offlineRoom = null;
        inLobby = false;
        region = CloudRegionCode.none;
        localPlayer = new PhotonPlayer(true, -1, string.Empty);
        roomList = new RoomInfo[0];
        roomListDirty = false;
        incoming.Clear();
        pausedForLevelLoad = false;
        SceneManager.sceneLoaded -= OnLevelLoaded;
        lastUsedViewSubId = 0;
        lastUsedViewSubIdStatic = 0;
        instantiated.Clear();
        serverTime = 0;
        serializeElapsed = 0f;
        automaticallySyncScene = false;
        autoJoinLobby = true;
        sendRate = 20;
        sendRateOnSerialize = 10;
    }

    // ---- state ----

    public static ConnectionState connectionState
    {
        get
        {
            if (isOfflineMode)
                return ConnectionState.Connected;
            switch (phase)
            {
                case Phase.Disconnected: return ConnectionState.Disconnected;
                case Phase.Connecting: return ConnectionState.Connecting;
                case Phase.Disconnecting: return ConnectionState.Disconnecting;
                default: return ConnectionState.Connected;
            }
        }
    }

    public static bool connected
    {
        get { return isOfflineMode || (phase != Phase.Disconnected && phase != Phase.Connecting && phase != Phase.Disconnecting); }
    }

    public static bool insideLobby
    {
        get { return inLobby; }
    }

    public static Room room
    {
        get { return isOfflineMode ? offlineRoom : currentRoom; }
    }

    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (isOfflineMode)
                return localPlayer;
            return currentRoom == null ? null : currentRoom.FindPlayer(currentRoom.masterClientId);
        }
    }

    public static bool isMasterClient
    {
        get { return isOfflineMode || (currentRoom != null && currentRoom.masterClientId == localPlayer.ID); }
    }

    /// <summary>The players of the room, the local one included; outside rooms just the local player.</summary>
    public static PhotonPlayer[] playerList
    {
        get { return room == null ? new[] { localPlayer } : room.players.ToArray(); }
    }

    public static string playerName
    {
        get { return localPlayer.NickName; }
        set { localPlayer.NickName = value; }
    }

    /// <summary>A local room without a server: setting it raises OnConnectedToMaster; rooms are created and joined at once.</summary>
    public static bool offlineMode
    {
        get { return isOfflineMode; }
        set
        {
            if (value == isOfflineMode)
                return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }

            isOfflineMode = value;
            offlineRoom = null;
            localPlayer.actorID = -1;
            localPlayer.room = null;
            if (value)
                Enqueue(() => PhotonMessages.Broadcast("OnConnectedToMaster"));
        }
    }

    /// <summary>
    /// Only stored in this stub: LoadLevel never reads it. In PUN, setting it makes clients load
    /// the level the master client loads.
    /// </summary>
    public static bool automaticallySyncScene { get; set; }

    /// <summary>Whether arriving on the master server joins the default lobby (OnJoinedLobby, then the room list).</summary>
    public static bool autoJoinLobby { get; set; }

    /// <summary>
    /// Only stored in this stub: nothing reads it. In PUN it sets how many times a second packets
    /// are sent.
    /// </summary>
    public static int sendRate { get; set; }

    /// <summary>How many times a second the owned views write OnPhotonSerializeView.</summary>
    public static int sendRateOnSerialize { get; set; }

    public static CloudRegionCode CloudRegion
    {
        get { return connected && !isOfflineMode ? region : CloudRegionCode.none; }
    }

    /// <summary>The round trip time in milliseconds; the server is in this process.</summary>
    public static int GetPing()
    {
        // Always 0 in this stub, unlike PUN, which reports the round trip time it measures to the
        // Photon server.
        return 0;
    }

    internal static int ServerTimestamp
    {
        get { return (int)(serverTime * 1000.0); }
    }

    // ---- connecting ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        // The game version is ignored in this stub and the region is fixed by
        // PhotonServer.SettingsRegion. In PUN the version is sent along so that only clients of
        // the same version meet, and the server comes from the settings asset.
        return Connect(PhotonServer.SettingsRegion, "ConnectUsingSettings");
    }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        // The game version is ignored in this stub as well, unlike PUN.
        return Connect(region, "ConnectToRegion");
    }

    private static bool Connect(CloudRegionCode target, string call)
    {
        if (phase != Phase.Disconnected)
        {
            Debug.LogWarning(call + "() failed. Can only connect while in state 'Disconnected'. Current state: " + connectionState);
            return false;
        }
        if (isOfflineMode)
        {
            offlineMode = false;
            Debug.LogWarning(call + "() disabled the offline mode. No longer offline.");
        }

        phase = Phase.Connecting;
        region = target;
        Enqueue(() =>
        {
            if (phase != Phase.Connecting)
                return;
            phase = Phase.OnMaster;
            PhotonMessages.Broadcast("OnConnectedToPhoton");
            ArriveOnMaster();
        });
        return true;
    }

    /// <summary>OnConnectedToMaster now; with autoJoinLobby the lobby is joined on the next frame.</summary>
    private static void ArriveOnMaster()
    {
        PhotonMessages.Broadcast("OnConnectedToMaster");
        if (autoJoinLobby)
            Enqueue(() =>
            {
                if (phase == Phase.OnMaster && !inLobby)
                    EnterLobby();
            });
    }

    private static void EnterLobby()
    {
        inLobby = true;
        roomListDirty = true;
        PhotonMessages.Broadcast("OnJoinedLobby");
    }

    public static void Disconnect()
    {
        if (isOfflineMode)
        {
            isOfflineMode = false;
            offlineRoom = null;
            localPlayer.actorID = -1;
            localPlayer.room = null;
            Enqueue(() => PhotonMessages.Broadcast("OnDisconnectedFromPhoton"));
            return;
        }
        if (phase == Phase.Disconnected || phase == Phase.Disconnecting)
            return;

        phase = Phase.Disconnecting;
        Enqueue(() =>
        {
            if (currentRoom != null)
                LeftRoomCleanup();
            inLobby = false;
            roomList = new RoomInfo[0];
            phase = Phase.Disconnected;
            PhotonMessages.Broadcast("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>The rooms of the lobby, as last listed (OnReceivedRoomListUpdate).</summary>
    public static RoomInfo[] GetRoomList()
    {
        return (RoomInfo[])roomList.Clone();
    }

    // ---- rooms ----

    public static bool CreateRoom(string roomName)
    {
        return CreateRoom(roomName, null, null);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (isOfflineMode)
            return EnterOfflineRoom(roomName, roomOptions, true);
        if (!ReadyOnMaster("CreateRoom"))
            return false;

        phase = Phase.Joining;
        Enqueue(() =>
        {
            if (phase != Phase.Joining)
                return;
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (PhotonServer.FindRoom(region, name) != null)
            {
                phase = Phase.OnMaster;
                PhotonMessages.Broadcast("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            EnterRoom(PhotonServer.AddRoom(name, roomOptions, region, typedLobby));
            PhotonMessages.Broadcast("OnCreatedRoom");
            PhotonMessages.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (isOfflineMode)
            return EnterOfflineRoom(roomName, null, false);
        if (!ReadyOnMaster("JoinRoom"))
            return false;
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
            return false;
        }

        phase = Phase.Joining;
        Enqueue(() =>
        {
            if (phase != Phase.Joining)
                return;
            Room target = PhotonServer.FindRoom(region, roomName);
            if (!CanJoin(target, "OnPhotonJoinRoomFailed"))
                return;
            EnterRoom(target);
            PhotonMessages.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (isOfflineMode)
        {
            if (offlineRoom == null)
            {
                Debug.LogWarning("PhotonNetwork.offlineMode.LeaveRoom() called without a room.");
                return false;
            }
            offlineRoom = null;
            localPlayer.actorID = -1;
            localPlayer.room = null;
            Enqueue(() => PhotonMessages.Broadcast("OnLeftRoom"));
            return true;
        }
        if (phase != Phase.InRoom)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionState);
            return false;
        }

        phase = Phase.Leaving;
        Enqueue(() =>
        {
            if (phase != Phase.Leaving)
                return;
            LeftRoomCleanup();
            phase = Phase.OnMaster;
            PhotonMessages.Broadcast("OnLeftRoom");
            Enqueue(() =>
            {
                if (phase == Phase.OnMaster)
                    ArriveOnMaster();
            });
        });
        return true;
    }

    private static bool ReadyOnMaster(string call)
    {
        if (phase == Phase.OnMaster)
            return true;
        if (phase == Phase.InRoom)
            Debug.LogError(call + " failed. Client is in a room. Use LeaveRoom() first.");
        else
            Debug.LogError(call + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    /// <summary>Whether the room can be joined; else the failure callback with Photon's error code.</summary>
    private static bool CanJoin(Room target, string failCallback)
    {
        short code = 0;
        string message = null;
        if (target == null)
        {
            code = 32758;
            message = "Game does not exist";
        }
        else if (!target.IsOpen)
        {
            code = 32764;
            message = "Game closed";
        }
        else if (target.IsFull)
        {
            code = 32765;
            message = "Game full";
        }
        if (code == 0)
            return true;

        phase = Phase.OnMaster;
        PhotonMessages.Broadcast(failCallback, new object[] { code, message });
        return false;
    }

    /// <summary>The local player joins the server's room; the room's buffered RPCs arrive after the join, in order.</summary>
    private static void EnterRoom(Room target)
    {
        target.AddPlayer(localPlayer);
        currentRoom = target;
        phase = Phase.InRoom;
        inLobby = false;
        lastUsedViewSubId = 0;
        lastUsedViewSubIdStatic = 0;
        PhotonServer.MarkRoomListDirty();
        foreach (PhotonServer.BufferedRpc rpc in target.bufferedRpcs)
        {
            PhotonPlayer sender = target.FindPlayer(rpc.SenderId);
            Enqueue(() => PhotonMessages.ExecuteRpc(Array.Find(Object.FindObjectsOfType<PhotonView>(), v => v.viewID == rpc.ViewId), rpc.MethodName, rpc.Parameters, sender, false));
        }
    }

    private static bool EnterOfflineRoom(string roomName, RoomOptions roomOptions, bool created)
    {
        if (offlineRoom != null)
        {
            Debug.LogError("In offline mode you still have to leave a room to enter another.");
            return false;
        }
        offlineRoom = new Room(roomName, roomOptions, CloudRegionCode.none, null, true);
        offlineRoom.AddPlayer(localPlayer);
        Enqueue(() =>
        {
            if (created)
                PhotonMessages.Broadcast("OnCreatedRoom");
            PhotonMessages.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>The local player leaves the server's room: its buffered RPCs go, what was network-instantiated is destroyed.</summary>
    private static void LeftRoomCleanup()
    {
        Room left = currentRoom;
        left.RemovePlayer(localPlayer);
        PhotonServer.RemoveIfEmpty(left);
        currentRoom = null;
        localPlayer.actorID = -1;
        foreach (GameObject go in instantiated)
        {
            if (go != null)
                Object.Destroy(go);
        }
        instantiated.Clear();
        lastUsedViewSubId = 0;
        lastUsedViewSubIdStatic = 0;
        PhotonServer.MarkRoomListDirty();
    }

    // ---- scenes ----

    /// <summary>Loads the scene (at the end of the frame); incoming messages wait until it is loaded.</summary>
    public static void LoadLevel(string levelName)
    {
        if (!pausedForLevelLoad)
            SceneManager.sceneLoaded += OnLevelLoaded;
        pausedForLevelLoad = true;
        SceneManager.LoadScene(levelName);
    }

    private static void OnLevelLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.sceneLoaded -= OnLevelLoaded;
        pausedForLevelLoad = false;
    }

    // ---- RPCs ----

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
    {
        if (!connected)
        {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return;
        }
        if (room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }

        object[] arguments = parameters ?? new object[0];

        if (isOfflineMode)
        {
            if (target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered)
                PhotonMessages.ExecuteRpc(view, methodName, arguments, localPlayer, true);
            return;
        }

        if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer)
            currentRoom.bufferedRpcs.Add(new PhotonServer.BufferedRpc(localPlayer.ID, view.viewID, methodName, arguments));

        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                PhotonMessages.ExecuteRpc(view, methodName, arguments, localPlayer, true);
                break;
            case PhotonTargets.MasterClient:
                if (isMasterClient)
                    PhotonMessages.ExecuteRpc(view, methodName, arguments, localPlayer, true);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                PhotonPlayer sender = localPlayer;
                Enqueue(() => PhotonMessages.ExecuteRpc(view, methodName, arguments, sender, false));
                break;
        }
    }

    /// <summary>Removes the buffered RPCs the player sent; the local player for itself, the master client for anyone.</summary>
    public static void RemoveRPCs(PhotonPlayer targetPlayer)
    {
        if (!connected)
        {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return;
        }
        if (!targetPlayer.IsLocal && !isMasterClient)
        {
            Debug.LogError("Error; Only the MasterClient can call RemoveRPCs for other players.");
            return;
        }
        if (currentRoom != null)
            currentRoom.bufferedRpcs.RemoveAll(rpc => rpc.SenderId == targetPlayer.ID);
    }

    // ---- instantiation ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        return Instantiate(prefabName, position, rotation, group, null);
    }

    /// <summary>A copy of the Resources prefab owned by the local player, its views numbered from player.ID * 1000.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!connected || room == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionState: " + connectionState);
            return null;
        }
        // The group argument goes nowhere in this stub, while in PUN it becomes the interest group
        // of the instantiated views.
        return DoInstantiate(prefabName, position, rotation, data, localPlayer.ID);
    }

    /// <summary>A copy of the Resources prefab owned by the room (the master client controls it); master client only.</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!connected || room == null)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be in a room. Current connectionState: " + connectionState);
            return null;
        }
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
            return null;
        }
        return DoInstantiate(prefabName, position, rotation, data, 0);
    }

    private static GameObject DoInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int creatorId)
    {
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        if (prefabViews.Length == 0)
        {
            Debug.LogError("Failed to Instantiate prefab:" + prefabName + ". Prefab must have a PhotonView component.");
            return null;
        }

        int[] viewIds = AllocateViewIds(creatorId, prefabViews.Length);

        // The prefab carries the ids while it is copied, so the copy's Awake already sees its view ids and owner.
        for (int i = 0; i < prefabViews.Length; i++)
            SetUp(prefabViews[i], viewIds[i], viewIds[0], data);
        GameObject go = (GameObject)Object.Instantiate(prefab, position, rotation);
        for (int i = 0; i < prefabViews.Length; i++)
            SetUp(prefabViews[i], 0, 0, null);

        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        for (int i = 0; i < views.Length && i < viewIds.Length; i++)
            SetUp(views[i], viewIds[i], viewIds[0], data);

        instantiated.Add(go);

        PhotonMessages.SendTo(go, "OnPhotonInstantiate", new PhotonMessageInfo(localPlayer, ServerTimestamp, null));
        return go;
    }

    private static void SetUp(PhotonView view, int viewId, int instantiationId, object[] data)
    {
        view.viewID = viewId;
        view.instantiationId = instantiationId;
        view.instantiationData = data;
    }

    /// <summary>Free view ids of the owner: owner * 1000 + 1..999, skipping ids that views already use.</summary>
    private static int[] AllocateViewIds(int ownerId, int count)
    {
        var used = new HashSet<int>();
        foreach (PhotonView view in Resources.FindObjectsOfTypeAll<PhotonView>())
        {
            if (view != null)
                used.Add(view.viewID);
        }

        var ids = new int[count];
        for (int i = 0; i < count; i++)
        {
            int subId = ownerId == 0 ? lastUsedViewSubIdStatic : lastUsedViewSubId;
            int id;
            for (int tries = 0; ; tries++)
            {
                if (tries >= MAX_VIEW_IDS)
                    throw new InvalidOperationException("AllocateViewID() failed. The player with ID " + ownerId + " has no free view ids left.");
                subId = subId % (MAX_VIEW_IDS - 1) + 1;
                id = ownerId * MAX_VIEW_IDS + subId;
                if (!used.Contains(id))
                    break;
            }
            used.Add(id);
            ids[i] = id;
            if (ownerId == 0)
                lastUsedViewSubIdStatic = subId;
            else
                lastUsedViewSubId = subId;
        }
        return ids;
    }

    /// <summary>Destroys the GameObject (end of frame) and drops its buffered RPCs.</summary>
    public static void Destroy(GameObject targetGo)
    {
        // Any caller may destroy any object in this stub. PUN lets only the owner or the master
        // client network-destroy an object and logs an error otherwise.
        if (targetGo == null)
            return;

        if (currentRoom != null)
        {
            foreach (PhotonView view in targetGo.GetComponentsInChildren<PhotonView>(true))
            {
                int viewId = view.viewID;
                currentRoom.bufferedRpcs.RemoveAll(rpc => rpc.ViewId == viewId);
            }
        }
        instantiated.Remove(targetGo);
        Object.Destroy(targetGo);
    }

    /// <summary>Destroys everything network-instantiated in the room and its buffered RPCs; master client only.</summary>
    public static void DestroyAll()
    {
        if (!isMasterClient)
        {
            Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
            return;
        }
        foreach (GameObject go in instantiated)
        {
            if (go != null)
                Object.Destroy(go);
        }
        instantiated.Clear();
        if (currentRoom != null)
            currentRoom.bufferedRpcs.Clear();
    }

    // ---- the frame loop ----

    /// <summary>Makes sure the client is hooked into the frame loop and the world reset.</summary>
    internal static void EnsureHooked()
    {
    }

    internal static void Enqueue(Action message)
    {
        incoming.Add(message);
    }

    /// <summary>
    /// Each frame: the messages that arrived before this frame are dispatched (held back from a LoadLevel until the
    /// scene is loaded), the lobby's room list is refreshed if it changed, and the owned views write on each send tick.
    /// </summary>
    private static void OnFrame()
    {
        serverTime += Time.unscaledDeltaTime;

        int count = incoming.Count;
        for (int i = 0; i < count && incoming.Count > 0 && !pausedForLevelLoad; i++)
        {
            Action message = incoming[0];
            incoming.RemoveAt(0);
            try
            {
                message();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (!pausedForLevelLoad && inLobby && roomListDirty)
        {
            roomListDirty = false;
            roomList = PhotonServer.ListRooms(region, TypedLobby.Default);
            PhotonMessages.Broadcast("OnReceivedRoomListUpdate");
        }

        RunViewUpdate();
    }

    /// <summary>
    /// On each send tick, while others are in the room, every view the local player controls writes OnPhotonSerializeView;
    /// the other players' copies would read it, and in this process there are none.
    /// </summary>
    private static void RunViewUpdate()
    {
        serializeElapsed += Time.unscaledDeltaTime;
        if (sendRateOnSerialize <= 0 || serializeElapsed < 1f / sendRateOnSerialize)
            return;
        serializeElapsed = 0f;

        if (isOfflineMode || currentRoom == null || phase != Phase.InRoom || currentRoom.PlayerCount <= 1)
            return;

        foreach (PhotonView view in Object.FindObjectsOfType<PhotonView>())
        {
            if (view == null || !view.isMine)
                continue;
            var stream = new PhotonStream(true, null);
            PhotonMessages.Serialize(view, stream, new PhotonMessageInfo(localPlayer, ServerTimestamp, view));
        }
    }
}
