using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// For stuff that should only be activate for the host.
/// </summary>
public class HideFromClient : MonoBehaviour {
    // Use this for initialization
    void Start () {
        Hide();
    }

    void OnEnable()
    {
        Hide();
    }

    void Hide()
    {
        if(!PhotonNetwork.isMasterClient)
            gameObject.SetActive(false);
    }
}
