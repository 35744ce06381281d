/*
 * Takes an upgradable item from a player, hides it inside itemHolder and starts its upgrade. When
 * WorkDone is called, the item waits to be collected, except a Chicken, which is released at once.
 * Item and isWorkDone together form three states: empty (no Item), working (Item set, not done)
 * and ready (Item set, done). Offline play goes through Interact(player). Online, Interact(int,
 * int) screens the request and broadcasts OnPlayerInteract, so every client places or releases the
 * same item. Disable pauses the upgrade and the animator, and Enable resumes both.
 */
using System.Collections;
using UnityEngine;

public class Furnace : Workstation
{
    private Animator _anim;
    /// <summary>
    /// Set only by OnWorkDone and cleared whenever the item is removed.
    /// </summary>
    private bool isWorkDone;
    private ParticleSystem smokeEmitter;
    public GameObject lightEmitter;

    public override void Awake()
    {
        base.Awake();
        _anim = GetComponent<Animator>();
        // Takes the first ParticleSystem found among the children as the smoke.
        smokeEmitter = GetComponentInChildren<ParticleSystem>();
    }


    public override void Interact(PlayerInteractions player)
    {
        if (IsDisabled)
            return;

        // The material is not checked here; OnTriggerStay2D only offers the interaction when
        // CheckMaterial accepts the carried item.
        if (Item == null)
        {
            if (!player.IsCarrying)
                return;

            Item = player.Item as UpgradableItem;
            Item.CurrentWorkstation = this;
            Item.PlaceItemInWorkshop(itemHolder);
            Item.Spr.enabled = false;
            Item.StartUpgrade();

            player.Item = null;
            player.IsCarrying = false;

            AudioManager.Instance.PlayEvent("Furnace_Put_Item", gameObject);
            PlayUpgradeSound(Item);
            UpdateStatistics(player, Item);

            player.RemoveInteractivity(this);
            _anim.SetBool("isActive", true);
            smokeEmitter.Play();
            lightEmitter.SetActive(true);
        }
        else
        {
            // While the item is still working, the interaction is dropped without giving anything
            // back.
            if (!isWorkDone)
            {
                Deselect();
                player.RemoveInteractivity(this);
                return;
            }

            if (Item.itemID == ItemID.Honeyflask)
            {
                player.PlayerStatistics.AddGrabbedHoneyFlasks();
            }
            Item.Interact(player);
            // Pausing after the hand-over stops the upgrade from progressing once the item has
            // left the furnace.
            Item.PauseUpgrade();
            Item.Spr.enabled = true;
            Item.CurrentWorkstation = null;
            Item = null;
            Deselect();
            player.RemoveInteractivity(this);
            isWorkDone = false;
            _anim.SetBool("isActive", false);
        }
    }

    public override void Interact(int playerId, int itemId)
    {
        if(Item == null)
        {
            UpgradableItem item = PUN_PhotonObjectFinder.FindViewWithComponent<UpgradableItem>(itemId);
            // The item must currently be held by someone.
            if (item.Player == null)
                return;

            // Only Ore, Honeycomb and Egg can be placed through the online path.
            if (item.itemID == ItemID.Ore || item.itemID == ItemID.Honeycomb || item.itemID == ItemID.Egg)
            { // Add reseted item to the station
                PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
                // Ignores repeated presses while the player's earlier request is still pending.
                if (player.WaitingForRpcResponse)
                    return;

                player.StartCoroutine(player.WaitForRpc(item.upgradesVariables[item.UpgradesIndex].timeToUpgrade));
                // Placement goes through the server so all clients apply it in the same order.
                PhotonView.RPC("OnPlayerInteract", PhotonTargets.AllViaServer, playerId, itemId);
            }
        }
        else if(isWorkDone)
        {
            // Pickup is sent to All, so the sending client runs it locally at once.
            PhotonView.RPC("OnPlayerInteract", PhotonTargets.All, playerId, itemId);
        }
    }

    [PunRPC]
    public IEnumerator OnPlayerInteract(int playerId, int itemId)
    {
        // Rechecked on every client because the state may have changed since the request was sent;
        // a working furnace rejects both placing and taking.
        if (IsDisabled || Item != null && !isWorkDone)
            yield break;

        PlayerInteractions player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        Furnace furnace = PUN_PhotonObjectFinder.FindViewWithComponent<Furnace>(PhotonView.viewID);

        if (Item == null)
        {
            if (!player.IsCarrying)
                yield break;

            UpgradableItem item = PUN_PhotonObjectFinder.FindViewWithComponent<UpgradableItem>(itemId);
            if (item == null)
                yield break;

            // Detaches the item from its carrier and parks it motionless at the holder's origin
            // before starting the upgrade.
            Item = item;
            Item.transform.SetParent(itemHolder);
            Item.Player = null;
            Item.PlayerId = null;
            Item.CurrentWorkstation = furnace;
            Item.Spr.enabled = false;
            Item.IsPicked = false;
            Item.transform.localPosition = new Vector3(0, 0, 0);
            Item.rb.velocity = Vector2.zero;
            Item.StartUpgrade();

            player.Item = null;
            player.IsCarrying = false;

            AudioManager.Instance.PlayEvent("Furnace_Put_Item", gameObject);
            PlayUpgradeSound(Item);
            UpdateStatistics(player, Item);
            isWorkDone = false;
            _anim.SetBool("isActive", true);
            smokeEmitter.Play();
            lightEmitter.SetActive(true);
        }
        else
        {
            if (!isWorkDone)
            {
                Deselect();
                player.RemoveInteractivity(this);
                yield break;
            }

            // Collecting a finished honey flask is credited to the player who takes it.
            if (Item.itemID == ItemID.Honeyflask)
            {
                player.PlayerStatistics.AddGrabbedHoneyFlasks();
            }

            // Hands the item to the player through the item's own RPC handler.
            Item.OnPlayerInteract(playerId);
            Item.Spr.enabled = true;
            Item.CurrentWorkstation = null;
            Item = null;
            Deselect();
            player.RemoveInteractivity(this);
            isWorkDone = false;
            _anim.SetBool("isActive", false);
        }
    }

    /// <summary>
    /// Credits the placing player by item type; any other type adds nothing.
    /// </summary>
    public void UpdateStatistics(PlayerInteractions player, UpgradableItem item)
    {
        switch (item.itemID)
        {
            case ItemID.Ore:
                player.PlayerStatistics.AddMeltedOre();
                break;
            case ItemID.Honeycomb:
                player.PlayerStatistics.AddHoneyflask();
                break;
            case ItemID.Egg:
                player.PlayerStatistics.AddChicken();
                break;
        }
    }

    public void PlayUpgradeSound(UpgradableItem item)
    {
        switch (item.itemID)
        { 
            case ItemID.Ore:
                AudioManager.Instance.PlayEvent("Furnace_Working_Ingot", gameObject);
                break;
            case ItemID.Honeycomb:
                AudioManager.Instance.PlayEvent("Furnace_Working_Honey", gameObject);
                break;
            case ItemID.Egg:
                AudioManager.Instance.PlayEvent("Chicken_Furnace", gameObject);
                break;
        }
    }

    public override void Disable()
    {
        base.Disable();
        if (Item != null)
        {
            // Pauses the upgrade so it does not progress while the furnace is disabled.
            Item.PauseUpgrade();
        }
        _anim.enabled = false;
    }

    public override void Enable()
    {
        base.Enable();
        if (Item != null)
        {
            // The upgrade restarts only if the item's type appears in itemIDArray.
            for (int i = 0; i < itemIDArray.Length; i++)
            {
                if (Item.itemID == itemIDArray[i])
                {
                    Item.StartUpgrade();
                }
            }
        }
        _anim.enabled = true;
        // Smoke and light return only when an item is still working; an empty or ready furnace
        // stays dark.
        if (Item != null && !isWorkDone)
        {
            smokeEmitter.Play();
            lightEmitter.SetActive(true);
        }
        else
        {
            smokeEmitter.Stop();
            lightEmitter.SetActive(false);
        }
    }
    
    public override void WorkDone()
    {
        OnWorkDone();
    }

    public void OnWorkDone()
    {
        _anim.SetBool("isActive", false);

        if(Item != null)
        {
            Item.Spr.enabled = true;
        }

        // A Chicken is made tangible and released straight away, so the furnace goes back to empty
        // instead of waiting for pickup.
        if (Item.itemID == ItemID.Chicken)
        {
            Item.CurrentWorkstation = null;
            Item.Tangible();
            Item = null;
            isWorkDone = false;
            smokeEmitter.Stop();
            lightEmitter.SetActive(false);
        }
        else
        {
            // Any other item now waits for a player to take it.
            isWorkDone = true;
            smokeEmitter.Stop();
            lightEmitter.SetActive(false);
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (IsDisabled)
                return;

        if(other.GetComponent<PlayerInteractions>())
        {
            var player = other.GetComponent<PlayerInteractions>();

            // When empty, the interaction is offered only to a player carrying an accepted
            // material.
            if(Item == null)
            {
                if (player.IsCarrying && player.Item != null)
                {
                    if (CheckMaterial(player.Item.itemID))
                    {
                        player.CheckInteractivity(this);
                    }
                    else
                    {
                        player.RemoveInteractivity(this);
                    }
                }
            }
            else if(isWorkDone)
            {
                // When ready, the interaction is offered only to an empty-handed player; while
                // working, offers are left unchanged.
                if (player.IsCarrying)
                {
                    player.RemoveInteractivity(this);
                }
                else
                {
                    player.CheckInteractivity(this);
                }
            }
        }
    }
}
