/*
 * An item that advances through a chain of upgrade stages while in a workstation, each stage with
 * its own duration. A workstation seats it with PlaceItemInWorkshop and starts or pauses the
 * timer. Update fills the bar, and when time is up UpgradeItem applies the stage locally offline
 * or by a master RPC online. UpgradesIndex is the next stage to apply; OnItemUpgraded advances it
 * and releases the workstation, and DowngradeItem sets it back for three item types.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class UpgradableItem : Item
{
    #region Public Variables

    /// <summary>
    /// Для следующего апгрейда требуется время
    /// </summary>
    private float _upgradeTimer;

    public UpgradeVariables[] upgradesVariables;
    private ParticleSystem readyItemParticle;
    
    public bool isUpgradeSlowed;
    [Range(0f, 100f)]
    public int slowPercentage;

    public Transform bar;
    public GameObject barParent;

    [Serializable]
    public class UpgradeVariables
    {
        public ItemID itemID;
        public Sprite sprite;
        public float timeToUpgrade;
    }

    #endregion

    #region Private Variables

    public Workstation CurrentWorkstation { get; set; }
    public int UpgradesIndex { get; set; }
    public Sprite FirstUnupgradedSprite { get; set; }
    public bool IsUnderSpell { get; set; }
    public GameObject UnderSpellArea { get; set; }
    public bool IsUpgrading { get; set; }

    #endregion

    #region Start, Update

    public override void Awake()
    {
        base.Awake();
        IsUnderSpell = false;
        FirstUnupgradedSprite = Spr.sprite;
        readyItemParticle = GetComponentInChildren<ParticleSystem>();
        if(readyItemParticle != null)
        {
            readyItemParticle.Stop();
        }
    }

    private void Update()
    {
        if (IsUpgrading)
        {
            // Keeps the stage lookup inside the array, e.g. index 3 with three stages becomes 2.
            if (UpgradesIndex >= upgradesVariables.Length)
            {
                UpgradesIndex = upgradesVariables.Length - 1;
            }

            if(isUpgradeSlowed)
            {
                // Example: slowPercentage 50 halves the rate, so a 4 s stage takes 8 s.
                _upgradeTimer += Time.deltaTime * ((100 - slowPercentage) / 100f);
            }
            else
            {
                _upgradeTimer += Time.deltaTime;
            }

            float barValue = bar.localScale.x;
            // Fraction of the current stage done, e.g. 1 s into a 4 s stage gives 0.25.
            barValue = _upgradeTimer / upgradesVariables[UpgradesIndex].timeToUpgrade;
            bar.localScale = new Vector3(barValue, bar.localScale.y, bar.localScale.z);

            if (_upgradeTimer >= upgradesVariables[UpgradesIndex].timeToUpgrade)
            {
                // Stopping first applies the stage once; another StartUpgrade is needed before the
                // next stage runs.
                IsUpgrading = false;
                _upgradeTimer = 0;
                bar.localScale = new Vector3(barValue, bar.localScale.y, bar.localScale.z);
                UpgradeItem();
            }
        }
    }

    #endregion

    #region Upgrading Process

    public void CurseItem(GameObject area)
    {
        UnderSpellArea = area;
        // Parenting the area to the item makes it follow the item.
        UnderSpellArea.transform.SetParent(tr);
        IsUnderSpell = true;
    }

    public void UncurseItem()
    {
        if(UnderSpellArea != null)
        {
            // The area is kept: its animator stops and its sprite fades to transparent over 0.1 s.
            UnderSpellArea.GetComponentInChildren<Animator>().enabled = false;
            UnderSpellArea.GetComponentInChildren<SpriteRenderer>().DOFade(0, 0.1f);
        }
       
        IsUnderSpell = false;
    }

    public void UpgradeItem()
    {
        bool isOffline = PhotonNetwork.connectionState == ConnectionState.Disconnected;

        if (isOffline)
        {
            OnItemUpgraded();
        }
        else if(PhotonNetwork.isMasterClient)
        {
            PhotonView.RPC("OnItemUpgraded", PhotonTargets.All);
        }
    }

    [PunRPC]
    public virtual void OnItemUpgraded()
    {
        // Applies stage UpgradesIndex's ID and sprite, then moves the index on, e.g. from 0 to 1.
        itemID = upgradesVariables[UpgradesIndex].itemID;
        Spr.sprite = upgradesVariables[UpgradesIndex].sprite;

        if (UpgradesIndex < upgradesVariables.Length)
        {
            UpgradesIndex++;
        }
        else
        {
            UpgradesIndex = upgradesVariables.Length - 1;
        }

        barParent.SetActive(false);

        // The ready particle plays once the index has passed the last stage.
        if (UpgradesIndex >= upgradesVariables.Length && readyItemParticle != null)
        {
            readyItemParticle.Play();
        }

        if(CurrentWorkstation != null)
        {
            CurrentWorkstation.WorkDone();
            CurrentWorkstation = null;
        }
    }

    public void DowngradeItem()
    {
        if(IsUnderSpell)
        {
            UncurseItem();
        }

        // Only these three types step back. A cannonball returns to the first stage's sprite with
        // index 1, and powder or ore return to the starting sprite with index 0. Any other type
        // keeps its ID and sprite, but the particle is still stopped and the downgrade is still
        // counted.
        switch (itemID)
        {
            case ItemID.BlackPowder:
                UpgradesIndex = 0;
                itemID = ItemID.RawBlackPowder;
                Spr.sprite = FirstUnupgradedSprite;
                break;
            case ItemID.CannonBall:
                itemID = ItemID.MeltedOre;
                UpgradesIndex = 1;
                Spr.sprite = upgradesVariables[0].sprite;
                Debug.Log("returning to melted bar");
                break;
            case ItemID.MeltedOre:
                UpgradesIndex = 0;
                itemID = ItemID.Ore;
                Spr.sprite = FirstUnupgradedSprite;
                Debug.Log("returning to raw ore");
                break;
        }

        if (readyItemParticle != null)
        {
            readyItemParticle.Stop();
        }

        FindObjectOfType<LevelStatistics>().ItemsDowngradedByKrampus();
    }

    #endregion

    #region Workstations

    /// <summary>
    /// Picking up clears the slowdown, so later upgrading runs at full speed unless slowed again.
    /// </summary>
    public override void Interact(PlayerInteractions player)
    {
        base.Interact(player);
        IsPicked = true;
        isUpgradeSlowed = false;
    }

    public override void Interact(int playerId)
    {
        base.Interact(playerId);
        IsPicked = true;
        isUpgradeSlowed = false;
    }

    /// <summary>
    /// Seats the item at the holder's origin, stopped, no longer held, with sorting order -6.
    /// </summary>
    public void PlaceItemInWorkshop(Transform itemHolder)
    {
        transform.parent = itemHolder;
        transform.localPosition = new Vector3(0, 0, 0);

        rb.velocity = new Vector2(0, 0);

        IsPicked = false;
        Spr.sortingOrder = -6;

        Deselect();
    }

    public void StartUpgrade()
    {
        // Shows the bar and restores unit scale; the timer keeps any time already gathered before
        // a pause.
        barParent.SetActive(true);
        IsUpgrading = true;
        transform.localScale = new Vector3(1, 1, 1);
    }

    public void PauseUpgrade()
    {
        IsUpgrading = false;
    }

    #endregion

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }


}
