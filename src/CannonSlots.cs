/*
 * Tracks the two loads a cannon needs, black powder and a bullet, and mirrors each in HUD icons
 * through property setters. A player hands an item in through ReceiveItem, which applies it
 * locally when offline or broadcasts OnItemReceived to every client when online. The handler
 * consumes the item, plays its load sound, records statistics and moves the cannon to Ready once
 * both loads are in. SerializeState syncs the two flags and the last bullet id. Non-master clients
 * joining a room rebuild the cannon's icons and dirty look from that synced state after a short
 * delay.
 */
using System;
using UnityEngine;

public class CannonSlots : MonoBehaviour
{
    private CannonBase _cBase;

    private PhotonView PhotonView { get; set; }

    public Color deactiveIconsColor;

    public SpriteRenderer blackPowderIcon;
    public SpriteRenderer blackPowderIconBG;
    public SpriteRenderer bulletIcon;
    public SpriteRenderer bulletIconBG;

    public Sprite hudFrameReadySprite;
    public Sprite hudFrameNormalSprite;

    /// <summary>
    /// Kept after the loaded bullet is cleared, so GetBullet and joining clients can still resolve
    /// the bullet prefab.
    /// </summary>
    public ItemID LastBulletId { get; set; }

    private Color activeIconsColor = new Color(1f, 1f, 1f, 1f);

    private bool _bulletReady;
    /// <summary>
    /// Every assignment refreshes the bullet icon and its background, even when the value does not
    /// change.
    /// </summary>
    public bool BulletReady
    {
        get { return _bulletReady; }
        set
        {
            _bulletReady = value;
            bulletIcon.gameObject.SetActive(value);
            bulletIconBG.color = value == false ? deactiveIconsColor : activeIconsColor;
        }
    }
    private bool _blackPowderReady;
    /// <summary>
    /// The powder icon stays visible when not loaded, drawn at half alpha over the inactive
    /// background.
    /// </summary>
    public bool BlackPowderReady
    {
        get { return _blackPowderReady; }
        set
        {
            _blackPowderReady = value;

            if (value)
            {
                blackPowderIcon.color = Color.white;
                blackPowderIconBG.color = activeIconsColor;
            }
            else
            {
                blackPowderIcon.color = new Color(1, 1, 1, 0.5f);
                blackPowderIconBG.color = deactiveIconsColor;
            }
        }
    }

    public void Awake()
    {
        _cBase = GetComponent<CannonBase>();
    }

    public void Start()
    {
        PhotonView = _cBase.PhotonView;
    }

    public void OnJoinedRoom()
    {
        StartCoroutine(this.UpdateCannonStateOnStart());
    }

    public void ReceiveItem(PlayerInteractions interactions)
    {
        int playerOwnerId = interactions.PlayerBase.PlayerViewId;

        // Offline there is no RPC to carry a player, so the interactions are parked in
        // _tempInteractions, and a null id tells OnItemReceived to use them.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            _tempInteractions = interactions;
            this.OnItemReceived(null);
        }
        else
        {
            // Sent to all via the server, so every client consumes the item and updates its slots
            // in the same order.
            PhotonView.RPC("OnItemReceived", PhotonTargets.AllViaServer, playerOwnerId);
        }
    }

    public System.Collections.IEnumerator UpdateCannonStateOnStart()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            yield break;

        // Only non-master clients in a room rebuild state here.
        if (PhotonNetwork.isMasterClient)
            yield break;

        // Waits briefly before reading the synced flags.
        yield return new WaitForSeconds(0.35f);

        if (_cBase.CannonStates.CannonState == CannonState.AwaitingBullets || _cBase.CannonStates.CannonState == CannonState.Ready)
        {
            // Re-assigning true reruns the setter after the icon sprite is reloaded from
            // LastBulletId's prefab.
            if (BulletReady)
            {
                var sceneName = SceneManagerHelper.ActiveSceneName;
                var path = PUN_PrefabFinder.FindPrefab(LastBulletId, sceneName);
                bulletIcon.sprite = Resources.Load<Bullet>(path).iconSprite;
                BulletReady = true;
            }
        }

        if (BulletReady && BlackPowderReady)
        {
            _cBase.CannonStates.ChangeState(CannonState.Ready);
        }

        if (_cBase.CannonStates.CannonState == CannonState.Dirty)
        {
            // A Dirty cannon recreates its dirty particle and sprite from the bullet prefab, then
            // reapplies Dirty.
            var bullet = _cBase.CannonShot.GetBullet().GetComponent<Bullet>();
            _cBase.CannonShot.InstantiateDirtyParticles(bullet);

            _cBase.CannonStates.ChangeState(CannonState.Dirty);
        }
    }

    private PlayerInteractions _tempInteractions;

    [PunRPC]
    public void OnItemReceived(int? playerId)
    {
        Debug.LogWarning("Item received.");
        PlayerInteractions player;

        // Null means the offline call from ReceiveItem; the stash is cleared after one use.
        if (playerId == null)
        {
            player = _tempInteractions;
            _tempInteractions = null;
        }
        else
        {
            var pid = Convert.ToInt32(playerId);
            player = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(pid);
        }

        var item = player.Item;

        switch (item.itemID)
        {
            case ItemID.BlackPowder:
                // A second powder arriving while one is loaded is ignored and stays with the
                // player.
                if (BlackPowderReady == false)
                {
                    _cBase.CannonSounds.PlayLoadSound(item.itemID);
                    player.PlayerStatistics.AddLoadCannonWithPowder();

                    BlackPowderReady = true;
                    player.Item = null;
                    player.IsCarrying = false;
                    player.ObjectSelected = null;

                    // Offline the item is destroyed locally. Online only the client that owns the
                    // item's view destroys it over the network, so the destroy is issued once.
                    if (playerId == null)
                        Destroy(item.gameObject);
                    else
                    {
                        if (item.PhotonView.owner.ID == PhotonNetwork.player.ID)
                        {
                            this.DestroyItem(item.PhotonView.viewID);
                        }
                    }
                }
                break;

            case ItemID.CannonBall:
            case ItemID.Honeyflask:
            case ItemID.WaterBalloon:
            case ItemID.Chicken:
                // Bullet items set the loaded Bullet from their ItemBullet component and show its
                // icon on both the slot and the ready indicator.
                if (BulletReady == false)
                {
                    _cBase.CannonSounds.PlayLoadSound(player.Item.itemID);
                    UpdateLoadCannonStatistics(player, item.itemID);

                    BulletReady = true;

                    _cBase.CannonShot.Bullet = item.GetComponent<ItemBullet>().bullet;

                    LastBulletId = item.GetComponent<ItemBullet>().itemID;
                    bulletIcon.sprite = _cBase.CannonShot.Bullet.iconSprite;
                    _cBase.CannonStates.readyIcon.GetComponent<SpriteRenderer>().sprite = _cBase.CannonShot.Bullet.iconSprite;

                    player.Item = null;
                    player.IsCarrying = false;
                    player.ObjectSelected = null;

                    if (playerId == null)
                        Destroy(item.gameObject);
                    else
                    {
                        if (item.PhotonView.owner.ID == PhotonNetwork.player.ID)
                        {
                            this.DestroyItem(item.PhotonView.viewID);
                        }
                    }
                }
                break;

            default:
                break;
        }

        // Checked after any item, so a cannon already holding both loads is set Ready again.
        if (BlackPowderReady && BulletReady)
        {
            _cBase.CannonStates.ChangeState(CannonState.Ready);
        }
    }

    [PunRPC]
    public void DestroyItem(int itemId)
    {
        var item = PUN_PhotonObjectFinder.FindViewWithComponent<UpgradableItem>(itemId);
        PhotonNetwork.Destroy(item.gameObject);
    }

    public void UpdateLoadCannonStatistics(PlayerInteractions player, ItemID bulletId)
    {
        switch (bulletId)
        {
            case ItemID.CannonBall:
                player.PlayerStatistics.AddLoadCannonWithCannonball();
                break;
            case ItemID.Honeyflask:
                player.PlayerStatistics.AddLoadCannonWithHoneyflask();
                break;
            case ItemID.WaterBalloon:
                player.PlayerStatistics.AddLoadCannonWithWaterballoon();
                break;
            case ItemID.Chicken:
                player.PlayerStatistics.AddLoadCannonWithChicken();
                break;
        }
    }

    /// <summary>
    /// Values are read in the order they are written, so a change to one side needs the same change
    /// on the other. Reading through the setters also refreshes the icons.
    /// </summary>
    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(_bulletReady);
            stream.SendNext(_blackPowderReady);
            stream.SendNext(LastBulletId);
        }
        else
        {
            BulletReady = (bool)stream.ReceiveNext();
            BlackPowderReady = (bool)stream.ReceiveNext();
            LastBulletId = (ItemID)stream.ReceiveNext();
        }
    }
}
