/*
 * Workstation that takes a carried upgradable item, starts its upgrade, and keeps a player busy at
 * the bench until WorkDone hands the item back. Interact(PlayerInteractions) acts directly and
 * remembers the worker in _player. Interact(int, int, float) checks that the bench is free, starts
 * the player's RPC wait and broadcasts OnPlayerInteract, which every client runs, recording the
 * worker in PlayerId. WorkDone finishes through OnWorkDoneRpc when connected and OnWorkDone
 * otherwise. Disable pauses the upgrade and frees whichever worker is recorded. OnTriggerStay2D
 * offers the bench to a nearby player only when it can take them.
 */
using System;
using UnityEngine;

public class Workshop : Workstation
{
    /// <summary>
    /// Worker set by the direct Interact path; null when nobody works through that path.
    /// </summary>
    private PlayerInteractions _player;
    private Animator _anim;

    /// <summary>
    /// Photon view id of the worker set by OnPlayerInteract; null while the bench is free on the
    /// networked path.
    /// </summary>
    public int? PlayerId { get; private set; }

    public override void Awake()
    {
        base.Awake();
        // Interact and OnWorkDone check this for null, while Disable, Enable and OnWorkDoneRpc use
        // it directly and expect an Animator.
        _anim = GetComponent<Animator>();
    }

    public override void Interact(PlayerInteractions player)
    {
        if (IsDisabled) return;
        // Empty bench: take the player's carried item and bind the player to it.
        if (Item == null)
        {
            if (!player.IsCarrying) return;
            
            Item = player.Item as UpgradableItem;
            // Parent the item to the holder at zero offset and stop its motion so it rests on the
            // bench.
            Item.transform.parent = itemHolder;
            Item.transform.localPosition = new Vector3(0, 0, 0);
            Item.rb.velocity = new Vector2(0, 0);
            
            Item.IsPicked = false;
            Item.CurrentWorkstation = this;
            Item.StartUpgrade();

            // The player is now bound: the bench leaves their interaction list, their hands are
            // emptied and they cannot drop.
            _player = player;
            Deselect();
            player.RemoveInteractivity(this);
            player.Item = null;
            player.CanDrop = false;
            
            int soundId;
            // Work reports a sound index through the out parameter, and PlayUpgradeSound uses it
            // with the character to pick the clip.
            player.Work(out soundId);
            PlayUpgradeSound(player.PlayerBase.CharacterId, soundId);
            
            UpdateStatistics(player, Item);

            if (_anim != null)
                _anim.SetBool("isActive", true);
        }
        else if (CheckMaterial(Item.itemID))
        {
            // A matching item is already on the bench, for example one Disable paused; a new
            // worker resumes its upgrade unless someone is already working.
            if (_player != null) return;
            
            _player = player;
            int soundId;
            _player.Work(out soundId);
            Item.transform.localPosition = new Vector3(0, 0, 0);
            Item.CurrentWorkstation = this;
            Item.StartUpgrade();
            
            PlayUpgradeSound(player.PlayerBase.CharacterId, soundId);
        }
    }

    public override void Interact(int playerId, int itemId, float milliseconds)
    {
        if (IsDisabled) return;
        // Networked entry: refuse while a worker is recorded on either path.
        if (_player != null || PlayerId != null) return;
        if (Item != null)
        {
            if (_player != null || PlayerId != null) return;
        }

        var player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        var upgradableItem = PUN_PhotonObjectFinder.FindViewWithComponent<UpgradableItem>(itemId);
        
        // Allows one pending request per player; the wait lasts the upgrade time of the item's
        // current upgrade stage.
        if (player.WaitingForRpcResponse) return;
        player.StartCoroutine(player.WaitForRpc(upgradableItem.upgradesVariables[upgradableItem.UpgradesIndex].timeToUpgrade));
        
        // Routing through the server makes every client, the sender included, apply requests in
        // the same order.
        PhotonView.RPC("OnPlayerInteract", PhotonTargets.AllViaServer, playerId, itemId, milliseconds);
    }

    [PunRPC]
    public void OnPlayerInteract(int playerId, int itemId, float milliseconds)
    {
        var milisecRpc = DateTime.Now.Millisecond;
        var diff = milisecRpc - milliseconds;
        
        var player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
        var workshop = PUN_PhotonObjectFinder.FindViewWithComponent<Workshop>(PhotonView.viewID);
        
        if (Item == null)
        {
            if (!player.IsCarrying) return;
            // Two players can both pass the checks in Interact before either RPC arrives; the
            // first one applied sets PlayerId and this check rejects the second.
            if (workshop.PlayerId != null) return;
            
            var upgradableItem = PUN_PhotonObjectFinder.FindViewWithComponent<UpgradableItem>(itemId);
            Item = upgradableItem;
            Item.transform.parent = itemHolder;
            Item.transform.localPosition = new Vector3(0, 0, 0);
            Item.rb.velocity = new Vector2(0, 0);
            
            Item.IsPicked = false;
            Item.CurrentWorkstation = workshop;
            Item.StartUpgrade();
            // Unlike the direct path, the player's Item and CanDrop are left unchanged here and
            // the worker is recorded by id only.
            PlayerId = playerId;
            Deselect();
            player.RemoveInteractivity(workshop);
            
            int soundId;
            player.Work(out soundId);
            PlayUpgradeSound(player.PlayerBase.CharacterId, soundId); 
            
            UpdateStatistics(player, Item);

            if (_anim != null)
                _anim.SetBool("isActive", true);
        }
        else if (CheckMaterial(Item.itemID))
        {
            // Resume an upgrade already on the bench, unless another worker is recorded.
            if (PlayerId != null) return;
            int soundId;
            player.Work(out soundId);
            PlayerId = playerId;
            Item.transform.localPosition = new Vector3(0, 0, 0);
            Item.CurrentWorkstation = this;
            Item.StartUpgrade();
            
            PlayUpgradeSound(player.PlayerBase.CharacterId, soundId); 
        }
    }

    /// <summary>
    /// Sound indices 0 to 2 each map to one clip; any other index plays nothing.
    /// </summary>
    public void PlayDefaultSounds(int soundId)
    {
        switch (soundId)
        {
            case 0:
                AudioManager.Instance.PlayEvent("Hammer", gameObject);
                break;
            case 1:
                AudioManager.Instance.PlayEvent("Wrench_1", gameObject);
                break;
            case 2:
                AudioManager.Instance.PlayEvent("Workshop_Craft_Gunpowder", gameObject);
                break;
        }
    }
    
    /// <summary>
    /// The character picks the clip set and soundId picks within it. Blacksmith uses the hammer for
    /// both 0 and 1. Poet, Waitress and Traitor ignore soundId, Babushka plays nothing, and
    /// unlisted characters fall back to PlayDefaultSounds.
    /// </summary>
    public void PlayUpgradeSound(CharacterId characterId, int soundId)
    {
        switch (characterId)
        {
            case CharacterId.Blacksmith:
                switch (soundId)
                {
                    case 0:
                    case 1:
                        AudioManager.Instance.PlayEvent("Hammer", gameObject);
                        break;
                    case 2:
                        AudioManager.Instance.PlayEvent("Blowtorch", gameObject);
                        break;
                }
                break;
            case CharacterId.Bard:
                switch (soundId)
                {
                    case 0:
                        AudioManager.Instance.PlayEvent("Bard_Lute_01", gameObject);
                        break;
                    case 1:
                        AudioManager.Instance.PlayEvent("Bard_Lute_02", gameObject);
                        break;
                    case 2:
                        AudioManager.Instance.PlayEvent("Bard_Flute", gameObject);
                        break;
                }
                break;
            case CharacterId.Chef:
                switch (soundId)
                {
                    case 0:
                        AudioManager.Instance.PlayEvent("Chef_Cleaver", gameObject);
                        break;
                    case 1:
                        AudioManager.Instance.PlayEvent("Chef_Melon", gameObject);
                        break;
                    case 2:
                        AudioManager.Instance.PlayEvent("Chef_Cooking", gameObject);
                        break;
                }
                break;
            case CharacterId.MidgetOgre:
                switch (soundId)
                {
                    case 0:
                        AudioManager.Instance.PlayEvent("Midget_Ogre_Trunk_03", gameObject);
                        break;
                    case 1:
                        AudioManager.Instance.PlayEvent("Midget_Ogre_Trunk_02", gameObject);
                        break;
                    case 2:
                        AudioManager.Instance.PlayEvent("Midget_Ogre_Trunk_01", gameObject);
                        break;
                }
                break;
            case CharacterId.Poet:
                AudioManager.Instance.PlayEvent("Poet_Skull", gameObject);
                break;
            case CharacterId.Waitress:
                AudioManager.Instance.PlayEvent("Waitress_Mug", gameObject);
                break;
            case CharacterId.Babushka:
                break;
            case CharacterId.King:
                switch (soundId)
                {
                    case 0:
                        AudioManager.Instance.PlayEvent("King_Bear", gameObject);
                        break;
                    case 1:
                        AudioManager.Instance.PlayEvent("King_Crown", gameObject);
                        break;
                    case 2:
                        AudioManager.Instance.PlayEvent("King_Amulet", gameObject);
                        break;
                }
                break;
            case CharacterId.Savage:
                switch (soundId)
                {
                    case 0:
                        AudioManager.Instance.PlayEvent("Savage_Shoes", gameObject);
                        break;
                    case 1:
                        AudioManager.Instance.PlayEvent("Savage_Head", gameObject);
                        break;
                    case 2:
                        AudioManager.Instance.PlayEvent("Savage_Jump", gameObject);
                        break;
                }
                break;
            case CharacterId.Traitor:
                AudioManager.Instance.PlayEvent("Traitor_Shield", gameObject);
                break;
            default:
                PlayDefaultSounds(soundId);
                break;
        }
    }
    
    /// <summary>
    /// Only these two item ids add a crafting statistic; other items leave statistics unchanged.
    /// </summary>
    public void UpdateStatistics(PlayerInteractions interactions, UpgradableItem item)
    {
        switch (item.itemID)
        {
            case ItemID.MeltedOre:
                interactions.PlayerStatistics.AddCraftedCannonball();
                break;
            case ItemID.RawBlackPowder:
                interactions.PlayerStatistics.AddCraftedPowder();
                break;
        }
    }

    /// <summary>
    /// The item stays on the bench with its upgrade paused, and the worker is released on whichever
    /// path recorded them.
    /// </summary>
    public override void Disable()
    {
        base.Disable();

        if (Item != null)
        {
            Item.PauseUpgrade();
        }

        if (_player != null)
        {
            // A kinematic worker has wings on and is parented, so both are undone before movement
            // returns.
            if (_player.GetComponent<Rigidbody2D>().isKinematic)
            {
                _player.ToggleWings(false);
                _player.transform.SetParent(null);
            }

            _player.PlayerController.EnableMovement();
            _player.IsCarrying = false;
            _player = null;
            PlayerId = null;
        }

        if (PlayerId != null)
        {
            // PlayerId has a value here, so the conversion yields the view id.
            var playerId = Convert.ToInt32(PlayerId);
            var interactions = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(playerId);
            interactions.PlayerController.EnableMovement();
            interactions.Item = null;
            interactions.IsCarrying = false;
            _player = null;
            PlayerId = null;
        }

        _anim.enabled = false;
    }

    public override void Enable()
    {
        base.Enable();

        _anim.enabled = true;
        // Reset to the idle state so a re-enabled bench does not show as working.
        _anim.SetBool("isActive", false);
    }

    public override void WorkDone()
    {
        // When connected the worker is recorded only in PlayerId, which OnWorkDoneRpc reads;
        // otherwise OnWorkDone relies on _player.
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            OnWorkDoneRpc();
            return;
        }
        
        OnWorkDone();
    }
    
    public void OnWorkDone()
    {
        // Hand the finished item to the worker and clear the bench; this needs _player to be set.
        Item.Interact(_player);
        Item.CurrentWorkstation = null;
        Item = null;

        if (_player.GetComponent<Rigidbody2D>().isKinematic)
        {
            _player.ToggleWings(false);
            _player.transform.SetParent(null);
        }

        // The worker carries again, can move and may drop the item.
        _player.IsCarrying = true;
        _player.PlayerController.EnableMovement();
        _player.CanDrop = true;
        _player = null;
        PlayerId = null;
        
        if (_anim != null)
            _anim.SetBool("isActive", false);
    }

    public void OnWorkDoneRpc()
    {
        // PlayerId is null once cleared, so this runs only while a networked worker is recorded.
        var id = Convert.ToInt32(PlayerId);
        Item.OnPlayerInteract(id);
        Item.CurrentWorkstation = null;
        Item = null;
        
        var interactions = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(id);
        // The view lookup can return null, so each use of the player is guarded.
        if (interactions != null && interactions.GetComponent<Rigidbody2D>().isKinematic)
        {
            interactions.ToggleWings(false);
            interactions.transform.SetParent(null);
            Debug.LogError("player is kinematic");
        }
        if (interactions != null)
        {
            interactions.PlayerController.EnableMovement();
            interactions.CanDrop = true;
        }
        
        PlayerId = null;
        _player = null;

        _anim.SetBool("isActive", false);
    }

    /// <summary>
    /// Each frame a player stays in the trigger, the bench is offered or withdrawn according to its
    /// state.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        if(IsDisabled)
            return;
        
        if (other.GetComponent<PlayerInteractions>())
        {
            var player = other.GetComponent<PlayerInteractions>();
            if (Item == null)
            {
                // Empty bench: offer it only to a carrying player whose item's id is accepted;
                // empty-handed players lose the offer.
                if (player.IsCarrying)
                {
                    if (player.Item != null)
                    {
                        if (CheckMaterial(player.Item.itemID))
                            player.CheckInteractivity(this);
                        
                    }
                }
                else
                {
                    player.RemoveInteractivity(this);
                }
            }
            else
            {
                // Occupied bench: offer it only when no worker is recorded and the player's hands
                // are free, so they can resume the upgrade.
                if (_player != null || PlayerId != null)
                {
                    player.RemoveInteractivity(this);
                    return;
                }
                if (player.IsCarrying)
                {
                    player.RemoveInteractivity(this);
                    return;
                }
                player.CheckInteractivity(this);
            }
        }
    }
}
