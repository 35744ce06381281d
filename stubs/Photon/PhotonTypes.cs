// Stand-in for PUN classic's small types: the enums, PunRPC, PhotonMessageInfo, PhotonStream, RoomOptions, TypedLobby, SceneManagerHelper and GetActive.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The state of the connection to the (in-process) Photon server.</summary>
public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}

/// <summary>The Photon Cloud regions; none while not connected.</summary>
public enum CloudRegionCode
{
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    au = 5,
    usw = 6,
    sa = 7,
    cae = 8,
    kr = 9,
    @in = 10,
    ru = 11,
    rue = 12,
    none = 4
}

/// <summary>Who receives an RPC; the Buffered ones are kept in the room for players who join later.</summary>
public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

/// <summary>Who sent an RPC or a serialized update, when, and through which view.</summary>
public struct PhotonMessageInfo
{
    private readonly int timeInt;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player;
        timeInt = timestamp;
        photonView = view;
    }

    /// <summary>The server time of sending, in seconds.</summary>
    public double timestamp
    {
        get { return ((double)(uint)timeInt) / 1000.0; }
    }
}

/// <summary>The values a view's owner writes in OnPhotonSerializeView, read back in the same order by the other copies.</summary>
public class PhotonStream
{
    private readonly bool write;
    private readonly List<object> writeData;
    private readonly object[] readData;
    private int currentItem;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        if (write)
            writeData = new List<object>();
        else
            readData = incomingData ?? new object[0];
    }

    public bool isWriting
    {
        get { return write; }
    }

    public void SendNext(object obj)
    {
        if (!write)
        {
            Debug.LogError("Error: you cannot write/send to a stream that is in reading mode");
            return;
        }
        writeData.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return readData[currentItem++];
    }
}

/// <summary>The settings of a room when it is created.</summary>
public class RoomOptions
{
    public bool IsVisible { get; set; } = true;
    public bool IsOpen { get; set; } = true;
    /// <summary>0 means no limit.</summary>
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    /// <summary>The keys of CustomRoomProperties that the lobby's room list shows.</summary>
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

/// <summary>A lobby by name and type; rooms are listed in the lobby they were created in.</summary>
public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public static readonly TypedLobby Default = new TypedLobby();

    public TypedLobby()
    {
        Name = string.Empty;
        Type = LobbyType.Default;
    }
}

public class SceneManagerHelper
{
    public static string ActiveSceneName
    {
        get { return SceneManager.GetActiveScene().name; }
    }
}

public static class GameObjectExtensions
{
    /// <summary>Whether the GameObject is active in the hierarchy.</summary>
    public static bool GetActive(this GameObject target)
    {
        return target.activeInHierarchy;
    }
}
