/*
 * Shows a left or right warning sign that fades in and out while pulsing in size, started either
 * locally or on every client through Photon.
 */
using UnityEngine;
using DG.Tweening;

public class SideWarning : MonoBehaviour {
    // Side warning (left / right)
    public bool isRightSide;
    public Sprite leftSign;
    public Sprite rightSign;

    private SpriteRenderer spr;
    private Tween fade;
    private Tween scale;

    public PhotonView PhotonView { get; set; }

    void Awake()
    {
        spr = GetComponent<SpriteRenderer>();
        this.PhotonView = GetComponent<PhotonView>();
        fade = spr.DOFade(1f, 0.5f).SetLoops(6, LoopType.Yoyo);
        scale = transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.5f).SetLoops(6, LoopType.Yoyo);
        fade.Pause();
        scale.Pause();
        // The sign is picked once here, so isRightSide must be set before Awake runs; the sign
        // then starts invisible at normal scale.
        spr.sprite = !isRightSide ? leftSign : rightSign;
        spr.color = new Color(1f, 1f, 1f, 0f);
        transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public void ActivateWarning()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnWarningActivated();
        }
        else
        {
            // The RPC goes through the server to all clients, the sender included, so every player
            // sees the warning.
            PhotonView.RPC("OnWarningActivated", PhotonTargets.AllViaServer);          
        }
        
    }

    /// <summary>
    /// A paused tween does not count as playing, so the first call builds new tweens; six yoyo
    /// loops of 0.5 s last 3 s and end at the start values.
    /// </summary>
    [PunRPC]
    public void OnWarningActivated()
    {
        if (!fade.IsPlaying())
        {
			fade = spr.DOFade(1f, 0.5f).SetLoops(6, LoopType.Yoyo);
        }

        if (!scale.IsPlaying())
        {
			scale = transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.5f).SetLoops(6, LoopType.Yoyo);
        }
    }
}
