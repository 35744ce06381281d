/*
 * Runs a fire that burns down over time. While lit, it keeps the FreezingEffect objects near it
 * from freezing. When its timer runs out it goes dark, sets those objects freezing, lifts any
 * witch spell and tells the witch. A player carrying the matching item relights it through
 * Interact. Offline, Interact destroys the item locally and calls Replenish; online, it destroys
 * the item over the network and sends Replenish to every client. Start must pick the burn time
 * before the first Replenish, because Replenish copies timeToExtinguish into the countdown. Only
 * the master client ends the fire online.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class Brazier : InteractableObject
{
    public ItemID itemID;
    /// <summary>
    /// Set from the player count in OnTimeToExtinguishSet; for any count other than 1 to 4 it keeps
    /// its previous value.
    /// </summary>
    private float timeToExtinguish;
    public Transform bar;
    public GameObject barBackground;
    public float timeToExtinguish4p;
    public float timeToExtinguish3p;
    public float timeToExtinguish2p;
    public float timeToExtinguish1p;
    public float timerMultiplier = 1f;
    public float effectRadius;
    public ParticleSystem fireAuraParticles;
    public GameObject fireAuraGameObject;
    public ParticleSystem fireParticles;
    /// <summary>
    /// Filled once in Start from whatever lies within effectRadius at that moment; objects arriving
    /// later are not tracked.
    /// </summary>
    private List<FreezingEffect> _freezingEffects = new List<FreezingEffect>();
    /// <summary>
    /// Current flame stage, 3 (full) down to 0; each stage change in Update applies once, and
    /// Replenish resets it to 3.
    /// </summary>
    private int fireIndex = 3;
    public GameObject offSmoke;
    /// <summary>
    /// Captured in Start so DispellEffect can return timerMultiplier to its value before any spell.
    /// </summary>
    private float initialTimerMultiplier;
    public ParticleSystem witchSpellSnow; 
    public GameObject witchSpell;
    public GameObject charcoal;
    /// <summary>
    /// Seconds of burn left; Replenish sets it to timeToExtinguish and Update drains it.
    /// </summary>
    public float _extinguishTimer;

    public bool IsActive { get; set; }
    public bool IsUnderSpell { get; set; }
    public bool IsTutorial { get; set; }
    public int? IceWitchId { get; set; }
    public IceWitch IceWitch { get; set; }
    public bool isExtinguished { get; set; }
    

    #region UnityFunctions

    public override void Start()
    {
        base.Start();
        SetTimeToExtinguish();
        IceWitchId = null;

        // A zero direction makes the cast act as an overlap test of the circle at the brazier's
        // position.
        RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, effectRadius, Vector2.zero);
        foreach(var hit in hits)
        {
            if (hit.transform.GetComponent<FreezingEffect>())
                _freezingEffects.Add(hit.transform.GetComponent<FreezingEffect>());
        }
        initialTimerMultiplier = timerMultiplier;
        Replenish();
        // Runs after the Replenish above, which calls LevelStatistics.LitBrazier, so the lighting
        // done at Start lowers BraziersLit by one here.
        FindObjectOfType<LevelStatistics>().BraziersLit--;
    }

    private void SetTimeToExtinguish()
    {
        // Online, the count is the room's MaxPlayers, meaning its capacity; offline, it is the
        // number of selected characters.
        int playersCount = PhotonNetwork.connectionState != ConnectionState.Disconnected ? PhotonNetwork.room.MaxPlayers : GameManager.Instance.selectedCharacters.Count;
        OnTimeToExtinguishSet(playersCount);
    }

    /// <summary>
    /// Marked as an RPC, but SetTimeToExtinguish calls it directly on the local client.
    /// </summary>
    [PunRPC]
    private void OnTimeToExtinguishSet(int numberOfPlayers)
    {
        if(numberOfPlayers == 4)
        {
            timeToExtinguish = timeToExtinguish4p;
        }
        else if (numberOfPlayers == 3)
        {
            timeToExtinguish = timeToExtinguish3p;
        }
        else if (numberOfPlayers == 2)
        {
            timeToExtinguish = timeToExtinguish2p;
        }
        else if (numberOfPlayers == 1)
        {
            timeToExtinguish = timeToExtinguish1p;
        }
    }

    private void Update()
    {
        if (IsDisabled)
            return;

        if (IsActive)
        {
            // With timeToExtinguish 60 and timerMultiplier 2, the timer loses 2 per second, so the
            // fire lasts 30 seconds.
            _extinguishTimer -= Time.deltaTime * timerMultiplier;
            float fillAmount = 1;
            fillAmount = _extinguishTimer / timeToExtinguish;

            bar.localScale = new Vector3(fillAmount, bar.localScale.y, bar.localScale.z);

            // At fill 0.5 with fireIndex 3, the flames drop to medium. Because these are else-ifs,
            // a drop past both thresholds in one frame takes two frames to reach the small stage.
            if (fillAmount < 0.66f && fireIndex == 3)
            {
                fireIndex--;
                var emission = fireParticles.emission;
                emission.rateOverTime = 15;
                var main = fireParticles.main;
                main.startSpeed = 1.5f;
                main.startSize = 0.45f;
            }
            else if (fillAmount < 0.33f && fireIndex == 2)
            {
                fireIndex--;
                var emission = fireParticles.emission;
                emission.rateOverTime = 8;
                var main = fireParticles.main;
                main.startSpeed = 0.5f;
                main.startSize = 0.3f;
            }
            else if (fillAmount <= 0f && fireIndex == 1)
            {
                fireIndex--;
            }

            // While lit, nearby effects are held unfrozen every frame.
            for (int i = 0; i < _freezingEffects.Count; i++)
            {
                _freezingEffects[i].isFreezing = false;
            }

            if (_extinguishTimer <= 0)
            {
                // Cleared first, so the countdown stops and the extinguish branch runs only once.
                IsActive = false;

                // Online clients that are not the master do not call Extinguish here; they wait
                // for the master's RPC.
                if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
                {
                    Extinguish();
                }
                else if (PhotonNetwork.isMasterClient)
                {
                    PhotonView.RPC("Extinguish", PhotonTargets.All);
                }

                // Hidden on every client, whether or not it ran Extinguish.
                barBackground.SetActive(false);
            }   
        }
    }

    #endregion
    #region Interact

    /// <summary>
    /// Offline path. It consumes the carried item and relights the fire.
    /// </summary>
    public override void Interact(PlayerInteractions player)
    {
        if (IsDisabled)
            return;

        player.IsCarrying = false;
        player.CanDrop = false;
        Destroy(player.Item.gameObject);
        player.Item = null;
        player.RemoveInteractivity(this);
        player.PlayerStatistics.AddTorchToBrazier();
        Replenish();
    }
    public override void Interact(int playerId)
    {
        if (IsDisabled)
            return;

        // Online path. The player is looked up by its Photon view ID.
        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        player.IsCarrying = false;
        player.CanDrop = false;
        PhotonNetwork.Destroy(player.Item.gameObject);
        player.Item = null;
        player.RemoveInteractivity(this);
        player.PlayerStatistics.AddTorchToBrazier();
        // Sent via the server so all clients, including this one, replenish in the same order.
        PhotonView.RPC("Replenish", PhotonTargets.AllViaServer);
    }
    [PunRPC]
    public void Extinguish()
    {
        AudioManager.Instance.PlayEvent("Brazier_End_Process", gameObject);
        fireAuraGameObject.SetActive(false);
        fireParticles.Stop();
        fireAuraParticles.Stop();
        charcoal.SetActive(true);
        offSmoke.SetActive(true);

        FindObjectOfType<LevelStatistics>().UnlitBrazier();

        // In the tutorial, only the visuals and statistics change; freezing, the spell and the
        // witch are left alone.
        if (IsTutorial)
            return;

        bar.localScale = new Vector3(0, bar.localScale.y, bar.localScale.z);

        for (int i = 0; i < _freezingEffects.Count; i++)
        {
            _freezingEffects[i].isFreezing = true;
            _freezingEffects[i].TimerSpeed(true);
        }
        DispellEffect();
        if(IceWitch != null)
        {
            // Notifies the witch, then drops the reference so a later extinguish does not notify
            // it again.
            IceWitch.BrazierExtinguished();
            IceWitch = null;
        }
    }
    [PunRPC]
    public void Replenish()
    {
        AudioManager.Instance.PlayEvent("Torch_Throw", gameObject);
        AudioManager.Instance.PlayEvent("Brazier_Lit", gameObject);
        IsActive = true;
        FindObjectOfType<LevelStatistics>().LitBrazier();

        _extinguishTimer = timeToExtinguish;
        barBackground.SetActive(true);
        fireAuraGameObject.SetActive(true);
        fireAuraParticles.Play();
        charcoal.SetActive(false);
        offSmoke.SetActive(false);


        fireParticles.Play();
        var emission = fireParticles.emission;
        // These values match flame stage 3, undoing any downgrade Update applied.
        emission.rateOverTime = 30;
        var main = fireParticles.main;
        main.startSpeed = 1.5f;
        main.startSize = 0.6f;
        fireIndex = 3;

        if (IsTutorial)
            return;

        // Skipped in the tutorial, matching Extinguish, which never froze these effects there.
        for (int i = 0; i < _freezingEffects.Count; i++)
        {
            _freezingEffects[i].isFreezing = false;
            _freezingEffects[i].UnFrozen();
        }
    }

    /// <summary>
    /// True only for the single item type this brazier burns.
    /// </summary>
    public bool CheckMaterial(ItemID _itemID)
    {
        if (_itemID == itemID)
        {
            return true;
        }

        return false;
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            var player = other.GetComponent<PlayerInteractions>();

            // Offers the interaction only while the player carries the matching item type;
            // otherwise any earlier offer is withdrawn.
            if (player.IsCarrying)
            {
                if (itemID == player.Item.itemID)
                {
                    player.CheckInteractivity(this);
                }
                else
                {
                    player.RemoveInteractivity(this);
                }
            }
            else
            {
                player.RemoveInteractivity(this);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            var player = other.GetComponent<PlayerInteractions>();

            player.RemoveInteractivity(this);
            Deselect();
        }
    }

    #endregion

    /// <summary>
    /// The multiplier replaces the current one rather than stacking; a value of 1.5 makes the fire
    /// drain 1.5 times faster.
    /// </summary>
    public void SpellEffect(float multiplier)
    {
        timerMultiplier = multiplier;
        IsUnderSpell = true;
        ToggleWitchParticleEffects(true);
    }

    public void ToggleWitchParticleEffects(bool on)
    {
        if (on)
        {
            witchSpellSnow.Play();
            witchSpell.SetActive(true);
        }
        else
        {
            witchSpellSnow.Stop();
            witchSpell.SetActive(false);
        }
    }

    public void DispellEffect()
    {
        timerMultiplier = initialTimerMultiplier;
        IsUnderSpell = false;
        ToggleWitchParticleEffects(false);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 1f, 0f, 0.75F);
        Gizmos.DrawWireSphere(transform.position, effectRadius);
    }

    public override void Disable()
    {
        base.Disable();
        // While disabled, Update does nothing, so the timer freezes and its bar is hidden.
        barBackground.SetActive(false);
    }

    public override void Enable()
    {
        base.Enable();
        // Shows the bar again, even if the fire has already gone out.
        barBackground.SetActive(true);
    }
}
