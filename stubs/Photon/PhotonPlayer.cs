// Stand-in for PUN's PhotonPlayer: a player of the in-process room server, with its actor number, nickname and custom properties.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    private readonly bool isLocal;
    internal int actorID = -1;
    internal Room room;
    private string nickName = string.Empty;
    private readonly Hashtable customProperties = new Hashtable();

    internal PhotonPlayer(bool isLocal, int actorID, string nickName)
    {
        this.isLocal = isLocal;
        this.actorID = actorID;
        this.nickName = nickName ?? string.Empty;
    }

    /// <summary>The actor number in the current room; -1 outside rooms.</summary>
    public int ID
    {
        get { return actorID; }
    }

    public string NickName
    {
        get { return nickName; }
        set { nickName = value ?? string.Empty; }
    }

    public bool IsLocal
    {
        get { return isLocal; }
    }

    public bool IsMasterClient
    {
        get { return room != null && room.masterClientId == actorID; }
    }

    public Hashtable CustomProperties
    {
        get { return customProperties; }
    }

    /// <summary>
    /// Merges the string keys into this player's properties (a null value removes the key) and tells every
    /// MonoBehaviour through OnPhotonPlayerPropertiesChanged(object[] { player, changedProperties }).
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null)
            return;

        Hashtable changed = PhotonProperties.StringKeys(propertiesToSet);
        PhotonProperties.Merge(customProperties, changed);

        if (room != null && !room.isOffline)
            PhotonServer.MarkRoomListDirty();

        PhotonNetwork.Enqueue(() => PhotonMessages.Broadcast("OnPhotonPlayerPropertiesChanged", new object[] { this, changed }));
    }

    /// <summary>The player of that actor number in the current room, or null.</summary>
    public static PhotonPlayer Find(int ID)
    {
        Room current = PhotonNetwork.room;
        if (current == null)
            return null;
        foreach (PhotonPlayer player in current.players)
        {
            if (player.actorID == ID)
                return player;
        }
        return null;
    }

    public override string ToString()
    {
        return "#" + ID.ToString("00") + " '" + NickName + "'" + (IsMasterClient ? "(master)" : "");
    }
}

internal static class PhotonProperties
{
    /// <summary>A copy holding only the string keys, as Photon keeps custom properties.</summary>
    internal static Hashtable StringKeys(Hashtable source)
    {
        var result = new Hashtable();
        foreach (var pair in source)
        {
            if (pair.Key is string)
                result[pair.Key] = pair.Value;
        }
        return result;
    }

    /// <summary>Copies the changes into target; a null value removes the key.</summary>
    internal static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (var pair in changes)
        {
            if (pair.Value == null)
                target.Remove(pair.Key);
            else
                target[pair.Key] = pair.Value;
        }
    }
}
