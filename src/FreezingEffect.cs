/*
 * Drives a gradual freeze on an interactable object and its reversal. While isFreezing is set, a
 * timer climbs toward three seconds. As it climbs it raises a blue overlay's alpha up to 0.35,
 * steps through eight ice sprites, slows upgrades or reloads, and at the limit disables the
 * object. When isFreezing is cleared the timer runs back down, fading the overlay, and at zero the
 * object is re-enabled and slowing cleared. Offline the Frozen and UnFrozen handlers run directly;
 * online only the master client calls them, as RPCs to every client via the server.
 */
using UnityEngine;

public class FreezingEffect : MonoBehaviour
{
    private InteractableObject interactableObject;
    /// <summary>
    /// Seconds for a full freeze; both the overlay alpha and the sprite step are fractions of this
    /// value.
    /// </summary>
    private float timeToFreeze = 3.0f;

    private float _freezingTimer;
    public SpriteRenderer freezingSpr;
    public SpriteRenderer freezingBlueLayer;
    public Sprite[] freezingIceSprites;

    /// <summary>
    /// Stays 0 here, so Awake always shows the first ice sprite.
    /// </summary>
    private int freezingSpriteIndex;

    private float _blueLayerAlpha;

    public bool isFreezing { get; set; }
    public PhotonView PhotonView { get; set; }

    private void Awake()
    {
        interactableObject = GetComponent<InteractableObject>();
        PhotonView = GetComponent<PhotonView>();

        if (PhotonView == null)
        {
            Debug.LogError("Object " + name + "doesn't have a photon view !");
        }

        freezingSpr.enabled = false;
        freezingSpr.sprite = freezingIceSprites[freezingSpriteIndex];

        // Set on wake, so the object begins freezing on its first frame.
        isFreezing = true;
    }

    private void Update()
    {
        if (isFreezing && _freezingTimer < timeToFreeze)
        {
            _freezingTimer += Time.deltaTime;
            // Alpha grows linearly, for example 1.5 / 3 * 0.35 = 0.175 halfway through.
            _blueLayerAlpha = _freezingTimer / timeToFreeze * 0.35f;
            freezingBlueLayer.color = new Color(0, 0.75f, 1f, _blueLayerAlpha);

            TimerSpeed(true);

            FreezingSprites(_freezingTimer);

            freezingSpr.enabled = true;
            // The outer check needs the timer below the limit, so once it overshoots and is
            // clamped the branch stops running and Frozen is sent only once per freeze.
            if (_freezingTimer > timeToFreeze)
            {
                _freezingTimer = timeToFreeze;
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    Frozen();
                }
                else
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        PhotonView.RPC("Frozen", PhotonTargets.AllViaServer);
                    }
                }
            }
        }
        else if (!isFreezing && _freezingTimer > 0)
        {
            // Thaw runs at the same rate as the freeze, so a full thaw also takes three seconds.
            _freezingTimer -= Time.deltaTime;
            _blueLayerAlpha = _freezingTimer / timeToFreeze * 0.35f;
            freezingBlueLayer.color = new Color(0, 0.75f, 1f, _blueLayerAlpha);
            FreezingSprites(_freezingTimer);

            if (_freezingTimer <= 0)
            {
                _freezingTimer = 0;
                if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    UnFrozen();
                }
                else
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        PhotonView.RPC("UnFrozen", PhotonTargets.AllViaServer);
                    }
                }
                TimerSpeed(false);
                freezingSpr.enabled = false;
            }
        }
    }

    /// <summary>
    /// Checks which component exists, then casts the cached interactableObject, so that field must
    /// be the same Workstation or Weapon instance.
    /// </summary>
    public void TimerSpeed(bool isSlowed)
    {
        if (GetComponent<Workstation>())
        {
            Workstation weapon = interactableObject as Workstation;
            if (weapon.Item != null)
            {
                weapon.Item.isUpgradeSlowed = isSlowed;
            }
        }
        if (GetComponent<Weapon>())
        {
            Weapon weapon = interactableObject as Weapon;
            weapon.isSlowedReload = isSlowed;
        }
    }

    /// <summary>
    /// Runs on every client when sent as an RPC. It plays the freeze sound and disables the object,
    /// and a workshop's held item too.
    /// </summary>
    [PunRPC]
    public void Frozen()
    {
        AudioManager.Instance.PlayEvent("Item_Freezing");
        interactableObject.Disable();
        if (interactableObject is Workshop)
        {
            Workshop workshop = (Workshop) interactableObject;
            if (workshop.Item != null)
            {
                workshop.Item.Disable();
            }
        }
    }

    [PunRPC]
    public void UnFrozen()
    {
        interactableObject.Enable();
        if (interactableObject is Workshop)
        {
            Workshop workshop = (Workshop)interactableObject;
            if (workshop.Item != null)
            {
                workshop.Item.Enable();
            }
        }
    }    

    /// <summary>
    /// Picks sprite index floor(ratio * 8) for a ratio strictly between 0 and 1. For example 1.2 /
    /// 3 = 0.4 selects index 3. At exactly 0 or 1 the current sprite is left unchanged, and the
    /// array must hold at least eight sprites.
    /// </summary>
    private void FreezingSprites(float timer)
    {
        if (timer / timeToFreeze > 0 && timer / timeToFreeze < 0.125f)
        {
            freezingSpr.sprite = freezingIceSprites[0];
        }
        else if (timer / timeToFreeze >= 0.125f && timer / timeToFreeze < 0.25f)
        {
            freezingSpr.sprite = freezingIceSprites[1];
        }
        else if (timer / timeToFreeze >= 0.25f && timer / timeToFreeze < 0.375f)
        {
            freezingSpr.sprite = freezingIceSprites[2];
        }
        else if (timer / timeToFreeze >= 0.375f && timer / timeToFreeze < 0.5f)
        {
            freezingSpr.sprite = freezingIceSprites[3];
        }
        else if (timer / timeToFreeze >= 0.5f && timer / timeToFreeze < 0.625f)
        {
            freezingSpr.sprite = freezingIceSprites[4];
        }
        else if (timer / timeToFreeze >= 0.625f && timer / timeToFreeze < 0.75f)
        {
            freezingSpr.sprite = freezingIceSprites[5];
        }
        else if (timer / timeToFreeze >= 0.75f && timer / timeToFreeze < 0.875f)
        {
            freezingSpr.sprite = freezingIceSprites[6];
        }
        else if (timer / timeToFreeze >= 0.875f && timer / timeToFreeze < 1f)
        {
            freezingSpr.sprite = freezingIceSprites[7];
        }
    }
}
