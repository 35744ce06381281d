// Stand-in for PUN's PhotonView: a network id and owner for a GameObject, through which RPCs are sent.
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    /// <summary>The actor number of the owner; 0 for scene objects, which the master client controls.</summary>
    public int ownerId;
    public OwnershipOption ownershipTransfer = OwnershipOption.Fixed;

    [SerializeField]
    private int viewIdField;

    /// <summary>Set on the views of a GameObject made by PhotonNetwork.Instantiate (the first view id); 0 otherwise.</summary>
    public int instantiationId;

    /// <summary>The data passed to PhotonNetwork.Instantiate.</summary>
    public object[] instantiationData { get; set; }

    /// <summary>The network id; setting it also sets ownerId (viewID / 1000).</summary>
    public int viewID
    {
        get { return viewIdField; }
        set
        {
            ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
            viewIdField = value;
        }
    }

    /// <summary>Whether the owner is a player in the current room.</summary>
    public bool isOwnerActive
    {
        get { return ownerId != 0 && PhotonPlayer.Find(ownerId) != null; }
    }

    /// <summary>True when the local player owns the view, or is master client and the owner is not in the room.</summary>
    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient); }
    }

    public PhotonPlayer owner
    {
        get { return PhotonPlayer.Find(ownerId); }
    }

    /// <summary>Calls the [PunRPC] methods of that name on this GameObject's MonoBehaviours, for the targets.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, parameters);
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        TransferOwnership(newOwner.ID);
    }

    public void TransferOwnership(int newOwnerId)
    {
        ownerId = newOwnerId;
    }

    public override string ToString()
    {
        return string.Format("View ({0}){1} on {2} {3}", ownerId, viewID, gameObject != null ? gameObject.name : "GO==null", isMine ? "(mine)" : "");
    }
}
