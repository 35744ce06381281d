/*
 * Shows a player's spell hand object for a set number of seconds. Awake picks the Animator
 * matching handType and hides the hand. ActivateHand shows the hand directly when offline. On the
 * master client it sends an RPC instead, so every client runs the timed show and hide.
 */
using System.Collections;
using UnityEngine;

public class KrampusSpellHand : MonoBehaviour {

    public enum HandType {
        Green,
        Yellow,
        Purple        
    }

    public HandType handType;
    public GameObject spellHandGo;
    public Animator greenHandAnim;
    public Animator yellowHandAnim;
    public Animator purpleHandAnim;
    
    public PhotonView PhotonView { get; set; }
    public Animator Anim { get; set; }

    private void Awake() {
        PhotonView = GetComponent<PhotonView>();
        
        switch (handType) {
            case HandType.Green:
                Anim = greenHandAnim.GetComponent<Animator>();
                break;
            
            case HandType.Yellow:
                Anim = yellowHandAnim.GetComponent<Animator>();
                break;
            case HandType.Purple:
                Anim = purpleHandAnim.GetComponent<Animator>();
                break;
        }
        
        spellHandGo.SetActive(false);
    }

    public void ActivateHand(float seconds) {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
            OnHandActivated(seconds);
        }
        
        else if (PhotonNetwork.isMasterClient) {
            
            if (PhotonView == null) {
                Debug.LogError("Photon View is null !!!!!");
                return;
            }
            
            // Online clients other than the master do nothing in ActivateHand. They show the hand
            // only when this RPC arrives.
            PhotonView.RPC("OnHandActivated", PhotonTargets.All, seconds);
        }
    }

    [PunRPC]
    public void OnHandActivated(float seconds) {
        StartCoroutine(ActivateHandCoroutine(seconds));
    }

    /// <summary>
    /// Each call starts its own coroutine, so when calls overlap, the first to finish hides the
    /// hand while a later one is still waiting.
    /// </summary>
    public IEnumerator ActivateHandCoroutine(float seconds) {
        spellHandGo.SetActive(true);
        yield return new WaitForSeconds(seconds);
        spellHandGo.SetActive(false);
    }
}
