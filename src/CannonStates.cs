/*
 * Runs one cannon's state machine. ChangeState turns the cannon's state into icon, slot-flag and
 * animator changes. Cleaning goes CleanCannon, then OnCannonCleaning (run locally, or on every
 * client by a server-ordered RPC), then Cleaning; OnCannonCleaned later returns the cannon to
 * Empty. CheckMaterial decides whether an item may be loaded, and SerializeState streams the state
 * value between clients. CurrentUser is the player cleaning the cannon; it is null while nobody is
 * cleaning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CannonStates : MonoBehaviour
{
    /// <summary>
    /// Item ids this cannon accepts; CheckMaterial searches this list.
    /// </summary>
    public List<ItemID> itemIds = new List<ItemID>();
    private PhotonView PhotonView { get; set; }
    public CannonState CannonState { get; protected set; }
    public GameObject DirtyCannonParticle { get; set; }
    public PlayerInteractions CurrentUser { get; set; }

    /// <summary>
    /// Fetched in Awake so Start and every later call can reach the base component's view, sprite,
    /// animator, slots and sounds.
    /// </summary>
    private CannonBase _cBase;

    protected string _basePath = "UI/Localization/";
    /// <summary>
    /// Kept as a field, so a language with no matching case reuses the folder set by the last call
    /// that matched.
    /// </summary>
    protected string _languagePath = string.Empty;

    public double LastNetworkDataReceivedTime;

    public GameObject bar;
    public GameObject barBackground;
    public GameObject dirtyIcon;
    public GameObject readyIcon;
    public Sprite NormalCannonSprite { get; set; }

    /// <summary>
    /// Carries the cleaning player from CleanCannon into OnCannonCleaning when offline, because
    /// that path passes null instead of a view id.
    /// </summary>
    private PlayerInteractions _tempInteractions;

    public void Awake()
    {
        _cBase = GetComponent<CannonBase>();
    }

    public void Start()
    {
        this.PhotonView = _cBase.PhotonView;
        dirtyIcon.SetActive(false);
        Physics2D.GetLayerCollisionMask(8);
        NormalCannonSprite = _cBase.Spr.sprite;
        CurrentUser = null;
    }

    /// <summary>
    /// Assigns the state first, then applies the visuals for Empty, Ready or Dirty. Any other
    /// state, such as Cleaning, only changes the stored value.
    /// </summary>
    public void ChangeState(CannonState state)
    {
        this.CannonState = state;

        switch (this.CannonState)
        {
            case CannonState.Empty:
                // Releases the player who was cleaning: their movement comes back before the
                // reference is cleared.
                if (CurrentUser != null)
                {
                    CurrentUser.PlayerController.EnableMovement();
                    CurrentUser = null;
                }
                dirtyIcon.SetActive(false);
                _cBase.CannonSlots.bulletIconBG.gameObject.SetActive(true);
                _cBase.CannonSlots.blackPowderIconBG.gameObject.SetActive(true);
                barBackground.SetActive(false);
                _cBase.Deselect();
                _cBase.Spr.sprite = NormalCannonSprite;
                Destroy(DirtyCannonParticle);
                // Both slot flags are cleared, so CheckMaterial will accept black powder and a
                // bullet again.
                _cBase.CannonSlots.BlackPowderReady = false;
                _cBase.CannonSlots.BulletReady = false;
                _cBase.Anim.SetTrigger("isClean");
                _cBase.Anim.enabled = true;
                break;
            case CannonState.Ready:
                readyIcon.SetActive(true);
                string language = LocalizationText.GetLanguage();
                string readyAnimation = string.Empty;

                // Picks the ready animator from the loaded bullet's item and the current language.
                // BlackPowder, WaterBalloon, unlisted items and unlisted languages leave
                // readyAnimation empty. IceBullet uses the WATERBALLOON animator names.
                switch(_cBase.CannonShot.Bullet.itemId)
                {
                    case ItemID.CannonBall:
                        switch (language)
                        {
                            case "EN":
                                _languagePath = "EnglishLocalization/";
                                readyAnimation = "READY_CANNONBALL_ANIMATOR_EN";
                                break;
                            case "PT":
                                _languagePath = "PortugueseLocalization/";
                                readyAnimation = "READY_CANNONBALL_ANIMATOR_PT";
                                break;
                            case "JP":
                                _languagePath = "JapaneseLocalization/";
                                readyAnimation = "READY_CANNONBALL_ANIMATOR_JP";
                                break;
                        }
                        break;
                    case ItemID.BlackPowder: break;
                    case ItemID.Honeyflask:
                        switch (language)
                        {
                            case "EN":
                                _languagePath = "EnglishLocalization/";
                                readyAnimation = "READY_HONEYFLASK_ANIMATOR_EN";
                                break;
                            case "PT":
                                _languagePath = "PortugueseLocalization/";
                                readyAnimation = "READY_HONEYFLASK_ANIMATOR_PT";
                                break;
                            case "JP":
                                _languagePath = "JapaneseLocalization/";
                                readyAnimation = "READY_HONEYFLASK_ANIMATOR_JP";
                                break;
                        }
                        break;
                    case ItemID.WaterBalloon: break;
                    case ItemID.IceBullet:
                        switch (language)
                        {
                            case "EN":
                                _languagePath = "EnglishLocalization/";
                                readyAnimation = "READY_WATERBALLOON_ANIMATOR_EN";
                                break;
                            case "PT":
                                _languagePath = "PortugueseLocalization/";
                                readyAnimation = "READY_WATERBALLOON_ANIMATOR_PT";
                                break;
                            case "JP":
                                _languagePath = "JapaneseLocalization/";
                                readyAnimation = "READY_WATERBALLOON_ANIMATOR_JP";
                                break;
                        }
                        break;
                    case ItemID.Chicken:
                        switch (language)
                        {
                            case "EN":
                                _languagePath = "EnglishLocalization/";
                                readyAnimation = "READY_CHICKEN_ANIMATOR_EN";
                                break;
                            case "PT":
                                _languagePath = "PortugueseLocalization/";
                                readyAnimation = "READY_CHICKEN_ANIMATOR_PT";
                                break;
                            case "JP":
                                _languagePath = "JapaneseLocalization/";
                                readyAnimation = "READY_CHICKEN_ANIMATOR_JP";
                                break;
                        }
                        break;
                }

                // Example: language "PT" with a CannonBall loads
                // "UI/Localization/PortugueseLocalization/ANIMATION/READY_CANNONBALL_ANIMATOR_PT".
                RuntimeAnimatorController anim = Resources.Load<RuntimeAnimatorController>(_basePath + _languagePath + "ANIMATION/" + readyAnimation);
                readyIcon.GetComponent<Animator>().runtimeAnimatorController = anim;
                _cBase.CannonSlots.bulletIconBG.gameObject.SetActive(false);
                _cBase.CannonSlots.blackPowderIconBG.gameObject.SetActive(false);
                _cBase.Anim.SetBool("isReady", true);
                break;
            case CannonState.Dirty:
                dirtyIcon.SetActive(true);
                string dirtyLanguage = LocalizationText.GetLanguage();
                string dirtyAnimation = string.Empty;

                // Picks the dirty-icon animator by language, following the same path rules as the
                // Ready case.
                switch (dirtyLanguage)
                {
                    case "EN":
                        _languagePath = "EnglishLocalization/";
                        dirtyAnimation = "CANNON_STATE_DIRTY_ANIMATOR_EN";
                        break;
                    case "PT":
                        _languagePath = "PortugueseLocalization/";
                        dirtyAnimation = "CANNON_STATE_DIRTY_ANIMATOR_PT";
                        break;
                    case "JP":
                        _languagePath = "JapaneseLocalization/";
                        dirtyAnimation = "CANNON_STATE_DIRTY_ANIMATOR_JP";
                        break;
                }

                RuntimeAnimatorController dirtyAnim = Resources.Load<RuntimeAnimatorController>(_basePath + _languagePath + "ANIMATION/" + dirtyAnimation);
                dirtyIcon.GetComponent<Animator>().runtimeAnimatorController = dirtyAnim;
                readyIcon.SetActive(false);

                // Clearing the slot flags and frames here means a dirty cannon shows no loaded
                // ammo. CheckMaterial refuses all items until cleaning sets the state back to
                // Empty.
                _cBase.CannonSlots.BulletReady = false;
                _cBase.CannonSlots.BlackPowderReady = false;
                _cBase.CannonSlots.bulletIconBG.sprite = _cBase.CannonSlots.hudFrameNormalSprite;
                _cBase.CannonSlots.blackPowderIconBG.sprite = _cBase.CannonSlots.hudFrameNormalSprite;
                _cBase.Anim.SetBool("isReady", false);
                // The animator is switched off after isReady is reset. The Empty case turns it
                // back on.
                _cBase.Anim.enabled = false;
                break;
        }
    }

    /// <summary>
    /// Does nothing while someone is already cleaning. Offline, it stores the player and runs the
    /// handler directly. Online, it sends the player's view id so every client runs the handler in
    /// the order the server delivers the RPCs.
    /// </summary>
    public void CleanCannon(PlayerInteractions interaction)
    {
        if (CurrentUser != null)
        {
            return;
        }

        int viewId = interaction.PlayerBase.PlayerViewId;

        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            _tempInteractions = interaction;
            OnCannonCleaning(null);
            return;
        }      

        PhotonView.RPC("OnCannonCleaning", PhotonTargets.AllViaServer, viewId);
    }

    /// <summary>
    /// Takes effect only on a Dirty cannon with no current user. When two players try at once, the
    /// first call to arrive sets CurrentUser and later calls return early.
    /// </summary>
    [PunRPC]
    public void OnCannonCleaning(int? playerId)
    {
        if(CurrentUser != null || this.CannonState != CannonState.Dirty)
        {
            return;
        }

        PlayerInteractions user;
        // A null id marks the offline path: the user comes from _tempInteractions, which is
        // cleared so it is not reused. Otherwise the id is looked up among the network views.
        if (playerId == null)
        {
            user = _tempInteractions;
            _tempInteractions = null;
        }
        else
        {
            var id = Convert.ToInt32(playerId);
            user = PUN_PhotonObjectFinder.FindViewWithComponent<PlayerInteractions>(id);
        }

        CurrentUser = user;
        _cBase.CannonSounds.PlayCleanSound(_cBase.CannonSlots.LastBulletId);
        barBackground.SetActive(true);
        dirtyIcon.SetActive(false);
        // The player is told to start cleaning before the state moves to Cleaning, which stores
        // the value without changing any visuals.
        CurrentUser.CleanCannon();

        ChangeState(CannonState.Cleaning);
    }

    /// <summary>
    /// Called when cleaning finishes: it lowers the user's wings if their body is kinematic,
    /// detaches the user from the cannon, then resets to Empty.
    /// </summary>
    public void OnCannonCleaned()
    {
        if (CurrentUser != null && CurrentUser.GetComponent<Rigidbody2D>().isKinematic)
        {
            CurrentUser.ToggleWings(false);
        }
        if (CurrentUser != null)
        {
            CurrentUser.Cannon = null;
        }
        // CurrentUser must still be set here, because the Empty case uses it to re-enable the
        // player's movement.
        ChangeState(CannonState.Empty);
        CurrentUser = null;
    }

    /// <summary>
    /// Returns true only when the item is in itemIds, the cannon is not Dirty and the matching slot
    /// is still free. BlackPowder checks BlackPowderReady and every other item checks BulletReady.
    /// Example: a CannonBall while BulletReady is true returns false.
    /// </summary>
    public bool CheckMaterial(ItemID itemId)
    {
        int itemsCount = itemIds.Count;
        if(this.CannonState == CannonState.Dirty)
        {
            return false;
        }

        for (int i = 0; i < itemsCount; i++)
        {
            if (itemId == itemIds[i])
            {
                if(itemId == ItemID.BlackPowder)
                {
                    if(_cBase.CannonSlots.BlackPowderReady == true)
                    {
                        return false;
                    }
                }
                else
                {
                    if(_cBase.CannonSlots.BulletReady == true)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Writer and reader must handle the same single value in the same order. The reader only
    /// assigns the property and records the timestamp; it does not call ChangeState, so icons and
    /// slots are left as they are.
    /// </summary>
    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(CannonState);
        }
        else
        {
            this.CannonState = (CannonState)stream.ReceiveNext();
            this.LastNetworkDataReceivedTime = info.timestamp;
        }
    }
}
