/*
 * The online menu, reached through Instance. Opening it connects to Photon through
 * PhotonRoomManager when offline, or selects its first button when already connected (MenuManager
 * leaves this menu's selection to it). LeaveOnlineMode disconnects and steps back to the previous
 * menu.
 */
using UnityEngine;

public class ConnectionManager : MonoBehaviour
{
    public static ConnectionManager Instance { get; set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            FindObjectOfType<PhotonRoomManager>().Connect();
            return;
        }

        MenuManager.Instance.CurrentSelectedGameObject = MenuManager.Instance.GetFirstChildButton(gameObject);
    }

    public void LeaveOnlineMode()
    {
        PhotonNetwork.Disconnect();
        MenuManager.Instance.waitingScreen.SetActive(false);
        MenuManager.Instance.PreviousMenu(GetComponent<UIObject>(), false);
    }
}
