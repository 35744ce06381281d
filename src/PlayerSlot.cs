/*
 * One player's place in the online room lobby. RoomLobby fills a free slot through the buffered
 * OnPlayerJoined RPC: every client shows the player's name there, and the owning client records
 * its slot, name and level progress in its Photon player properties, which the lobby, character
 * select and level select read. OnPlayerReady mirrors the ready toggle, and the owner then asks
 * RoomLobby to check whether everyone is ready. OnPlayerLeftRoomLobby and ResetSlot empty the slot
 * again; a locked slot takes no input.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

public class PlayerSlot : MonoBehaviour
{
    public Button SlotButton;
    public Toggle playerReadyToggle;
    public Text toggleActionText;
    public Text playerNameText;

    /// <summary>
    /// The Photon player id of the slot's player; -1 while the slot is empty.
    /// </summary>
    public int PlayerId { get; set; } = -1;
    public bool IsReady { get; set; }
    public PhotonView PhotonView { get; set; }

    private bool IsMine { get { return PlayerId == PhotonNetwork.player.ID; } }

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    [PunRPC]
    public void OnPlayerJoined(string playerName, int playerId, int slotIndex, int furthestRealm, int realmFurthestLevel,
        byte[] nooblandLevelData, byte[] trollmeriaLevelData, byte[] punsylvaniaLevelData)
    {
        PlayerId = playerId;
        IsReady = false;
        playerNameText.text = playerName;

        if (!IsMine)
            return;

        PhotonNetwork.player.SetCustomProperties(new Hashtable
        {
            { "SlotId", slotIndex },
            { "PlayerName", playerName },
            { "FurthestRealm", furthestRealm },
            { "RealmFurthestLevel", realmFurthestLevel },
            { "NooblandLevelData", nooblandLevelData },
            { "TrollmeriaLevelData", trollmeriaLevelData },
            { "PunsylvaniaLevelData", punsylvaniaLevelData }
        });
    }

    [PunRPC]
    public void OnPlayerReady(bool isReady)
    {
        IsReady = isReady;
        playerReadyToggle.isOn = isReady;

        if (!IsMine)
            return;

        toggleActionText.text = isReady ? "CANCEL" : "READY";
        RoomLobby.Instance.UpdateReadyStatus();
    }

    [PunRPC]
    public void OnPlayerLeftRoomLobby()
    {
        ResetSlot();
    }

    public void LockSlot()
    {
        SlotButton.interactable = false;
        playerReadyToggle.interactable = false;
    }

    public void ResetSlot()
    {
        PlayerId = -1;
        IsReady = false;
        playerReadyToggle.isOn = false;
        playerNameText.text = string.Empty;
        toggleActionText.text = string.Empty;

        LockSlot();
    }
}
