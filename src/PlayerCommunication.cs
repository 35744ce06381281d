/*
 * Lets the locally controlled player open a wheel of item icons and pick one to show in a speech
 * balloon above the pirate, shared with other players through Photon. Awake turns on the icons
 * that fit the current realm and level. Update counts down an active balloon and otherwise polls
 * input through CommunicationInput. Each pick goes from ActivateBalloon to OnBalloonActivated, run
 * locally when disconnected and as an RPC to everyone otherwise. While a balloon shows,
 * _enableCommunication stays false, so no wheel can open until the timer calls DeactivateBalloon.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handle Pirate communications (emoticons on the head for requests/information)
/// </summary>

public class PlayerCommunication : MonoBehaviour
{

    #region attributes
    //temp time value
    private float balloonTimer = 0;
    //time while balloon is active
    public float balloonExitTime = 3.0f;
    //if balloon is active
    private bool isBalloonActive = false;
    /// <summary>
    /// Shown on the wheel by the right-trigger or crafted-material-wheel key path in
    /// CommunicationInput; the open paths there turn on one slot set and hide the other.
    /// </summary>
    [Tooltip("Slots for every needed materials")] public GameObject needControllerSlots;
    [Tooltip("Slots for every craftable materials")] public GameObject craftControllerSlots;
    private GameObject _slots;
    [Header("Materials")]
    [Tooltip("THe brown wheel")] public GameObject materialsWheel;
    [Tooltip("The ball of honeycomb")] public GameObject honeyCombSprite;
    [Tooltip("The ball of egg")] public GameObject eggSprite;
    [Header("Crafted")]
    [Tooltip("THe orange wheel")] public GameObject craftedWheel;
    [Tooltip("A chicken icon")] public GameObject chickenSprite;
    [Tooltip("A honeyflask icon")] public GameObject honeyFlaskSprite;
    [Tooltip("A waterballoon icon")] public GameObject waterBalloonSprite;
    [Tooltip("A torch icon")] public GameObject torchSprite;
    [Tooltip("A battery icon")] public GameObject batterySprite;
    [Tooltip("A plus icon")] public GameObject noneCraftSprite;
    [Tooltip("A x icon")] public GameObject noneSpecialSprite;
    /// <summary>
    /// For display
    /// </summary>
    private StatisticsSceneDetails LevelDetails;
    /// <summary>
    /// Set in Awake from this object's PlayerBase; its PhotonView decides ownership and carries
    /// both RPCs.
    /// </summary>
    public PlayerBase PlayerBase { get; private set; }

    /// <summary>
    ///Toggle for method BubbleChatActivate
    /// </summary>
    public CommunicationBalloon communicationBalloon;
    [SerializeField]
    private SideWarning leftWarning;
    [SerializeField]
    private SideWarning rightWarning;
    public PlayerInput PlayerInput { get; private set; }
    // can the communication be enable?
    private bool _enableCommunication = true;
    /// <summary>
    /// True from the frame a wheel opens until its button is released or an item is picked;
    /// PlayerController reads it to hold back jumping, interacting, cannon use and dropping.
    /// </summary>
    public bool IsCircleOpened { get; set; }
    /// <summary>
    /// Which slot set is showing; both flags are sent with a pick so every copy of the player shows
    /// the matching Need or Get part of the balloon.
    /// </summary>
    private bool IsNeedPanelOpen = false;
    private bool IsCraftPanelOpen = false;
    public Sprite NeedTextSprite;
    public Sprite CraftTextSprite;
    #endregion

    private void Awake()
    {
        // PlayerBase must sit on the same GameObject, and the PlayerInput it exposes at this
        // moment is the one cached.
        PlayerBase = GetComponent<PlayerBase>();
        PlayerInput = PlayerBase.PlayerInput;

        // Supplies the level's HasSpecialBullet and HasSpecialMechanic flags, read here and again
        // on each pick.
        LevelDetails = FindObjectOfType<StatisticsSceneDetails>();

        // Each realm shows its special-bullet icon, or the plus icon when the level has none;
        // Trollmeria and Punsylvania also show their mechanic icon, and the tutorial shows the x
        // icon instead. A realm not listed here turns none of these icons on.
        if (SceneHelper.GetCurrentRealm() == Realm.Tutorial)
        {
            //Get the sprites for the tut
            noneSpecialSprite.SetActive(true);
            if (LevelDetails.HasSpecialBullet)
                honeyFlaskSprite.SetActive(true);
            else
                noneCraftSprite.SetActive(true);
           

        }

        else if(SceneHelper.GetCurrentRealm() == Realm.Trollmeria)
        {
            if (LevelDetails.HasSpecialBullet)
            {
                waterBalloonSprite.SetActive(true);
                
            }
            else
                 noneCraftSprite.SetActive(true);
            torchSprite.SetActive(true);

        }

        else if (SceneHelper.GetCurrentRealm() == Realm.Punsylvania)
        {
            if (LevelDetails.HasSpecialBullet)
                chickenSprite.SetActive(true);
            else
                noneCraftSprite.SetActive(true);
            batterySprite.SetActive(true);
        }
    }

    void Start()
    {
        // Start runs after every Awake. When several warnings share a side, the last one found
        // wins, and a side with none found keeps its Inspector value.
        SideWarning[] warnings = FindObjectsOfType<SideWarning>();

        for (int i = 0; i < warnings.Length; i++)
        {
            if (warnings[i].isRightSide)
            {
                rightWarning = warnings[i];
            }
            else
            {
                leftWarning = warnings[i];
            }
        }
    }

    private void Update()
    {
        // Nothing below runs while loading, while input is blocked, or on a copy owned by another
        // client. The balloon timer therefore advances only on the owner and only while input is
        // free, and the owner's DeactivateBalloon hides the balloon on every copy.
        if (GameManager.Instance.IsLoading)
        {
            return;
        }
        if(this.PlayerBase.PlayerInput.IsBlocked)
            return;
        if (PhotonNetwork.connectionState == ConnectionState.Connected && !PlayerBase.PhotonView.isMine)
            return;

        if (isBalloonActive)
        {
            // With the default balloonExitTime of 3.0, at 60 frames a second the balloon closes
            // after about 180 frames, and the same step re-enables communication.
            balloonTimer += Time.deltaTime;
            if (balloonTimer >= balloonExitTime)
            {
                isBalloonActive = false;
                this._enableCommunication = true;
                DeactivateBalloon();
            }
        }
        // No wheel can open for as long as a balloon is up.
        if (!_enableCommunication)
        {
            return;
        }

        CommunicationInput();

    }

    /// <summary>
    /// Each wheel opens on its button press and closes on its release, and the other wheel's block
    /// is skipped while one is open. Item buttons count only while a wheel is open.
    /// </summary>
    public void CommunicationInput()
    {

        // All needed materials input
        if (IsNeedPanelOpen == false)
        {
            //if the player is already opened a wheel
            if (PlayerInput.GetLeftTriggerDown && !IsCircleOpened || PlayerInput.KbGetRawMaterialWheelDown && !IsCircleOpened)
            {
                //Activation
                craftedWheel.SetActive(true);
                // The left-trigger path shows craftControllerSlots on the shared craftedWheel and
                // marks the craft panel as open.
                craftControllerSlots.SetActive(true);
                //Security sets
                needControllerSlots.SetActive(false);
                this.IsCircleOpened = true;
                this.IsCraftPanelOpen = true;

            }
            // Closes only if the wheel is still showing, so a release after a pick has already
            // hidden it changes nothing.
            if (PlayerInput.GetLeftTriggerUp && craftedWheel.activeInHierarchy || PlayerInput.KbGetRawMaterialWheelUp && craftedWheel.activeInHierarchy)
            {
                craftedWheel.SetActive(false);
                craftControllerSlots.SetActive(false);
                this.IsCircleOpened = false;
                this.IsCraftPanelOpen = false;
            }
        }
        // All crafted materials input
        if (IsCraftPanelOpen == false)
        {

            // The right-trigger path reuses craftedWheel but shows needControllerSlots and marks
            // the need panel as open.
            if (PlayerInput.GetRightTriggerDown && !IsCircleOpened || PlayerInput.KbGetCraftedMaterialWheelDown && !IsCircleOpened && !IsCraftPanelOpen)
            {
                craftedWheel.SetActive(true);
                craftControllerSlots.SetActive(false);
                needControllerSlots.SetActive(true);
                this.IsCircleOpened = true;
                this.IsNeedPanelOpen = true;
            }
            if (PlayerInput.GetRightTriggerUp && craftedWheel.activeInHierarchy || PlayerInput.KbGetCraftedMaterialWheelUp && craftedWheel.activeInHierarchy)
            {
                craftedWheel.SetActive(false);
                needControllerSlots.SetActive(false);
                this.IsCircleOpened = false;
                this.IsNeedPanelOpen = false;
            }
        }

        //The stuff on the balloons when the circle wheebl is opened
        if (PlayerInput.GetJumpButton && IsCircleOpened || PlayerInput.KbGetJumpButton && IsCircleOpened || PlayerInput.KbGetNumber1Pressed && IsCircleOpened)
        {
            // Jump or 1 picks black powder in every realm.
            ItemID itemID = ItemID.None;
            itemID = ItemID.BlackPowder;
            ActivateBalloon(itemID);
        }

        if (PlayerInput.GetAction2ButtonDown && IsCircleOpened || PlayerInput.KbGetCannonButtonDown && IsCircleOpened || PlayerInput.KbGetNumber2Pressed && IsCircleOpened)
        {
            // Returning here ends the whole method for this frame, so the item buttons below are
            // not checked.
            if (!LevelDetails.HasSpecialBullet)
                return;
            ItemID itemID = ItemID.None;
            // Only three realms are matched; in any other realm the item stays None and is still
            // sent.
            if (SceneHelper.GetCurrentRealm() == Realm.Tutorial)
                itemID = ItemID.Honeyflask;
            else if (SceneHelper.GetCurrentRealm() == Realm.Trollmeria)
                itemID = ItemID.WaterBalloon;
            else if (SceneHelper.GetCurrentRealm() == Realm.Punsylvania)
                itemID = ItemID.Chicken;
            ActivateBalloon(itemID);
        }

        if (PlayerInput.GetCannonButtonDown && IsCircleOpened || PlayerInput.KbGetSButtonDown && IsCircleOpened  || PlayerInput.KbGetNumber3Pressed && IsCircleOpened)
        {
            // Also ends the method when the level has no special mechanic. The tutorial gets no
            // balloon here even with the flag set, because only two realms are matched.
            if (!LevelDetails.HasSpecialMechanic)
                return;
            if (SceneHelper.GetCurrentRealm() == Realm.Trollmeria)
                ActivateBalloon(ItemID.Torch);
            else if (SceneHelper.GetCurrentRealm() == Realm.Punsylvania)
                ActivateBalloon(ItemID.Battery);
        }

        if (PlayerInput.GetActionButtonDown && IsCircleOpened || PlayerInput.KbGetActionButtonDown && IsCircleOpened || PlayerInput.KbGetNumber4Pressed && IsCircleOpened)
        {
            // Action or 4 picks the cannon ball.
            ActivateBalloon(ItemID.CannonBall);
        }
    }
    
    // Activate and deactivate methods for bubbles
    public void ActivateBalloon(ItemID itemId)
    {
        // Any state other than Disconnected goes through the RPC. When offline, the call runs at
        // once and clears IsCircleOpened, so later button checks in the same frame find no wheel
        // open.
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnBalloonActivated((int)itemId, IsCraftPanelOpen, IsNeedPanelOpen);
        }
        else
        {
            // The item is sent as an int, and the panel flags come from this client, so every copy
            // shows the same balloon shape.
            PlayerBase.PhotonView.RPC("OnBalloonActivated", PhotonTargets.All, (int)itemId, IsCraftPanelOpen, IsNeedPanelOpen);
        }
        // The warnings stand at the screen's sides: past one, the balloon is off-screen
        if (transform.position.x < leftWarning.transform.position.x)
            leftWarning.ActivateWarning();
        else if (transform.position.x > rightWarning.transform.position.x)
            rightWarning.ActivateWarning();
    }
    
    /// <summary>
    /// Runs on every copy. It resets balloonTimer, so a new pick restarts the countdown.
    /// </summary>
    [PunRPC]
    public void OnBalloonActivated(int itemId, bool isCraftPanelOpen, bool isNeedPanelOpen)
    {
        communicationBalloon.ItemRequest = (ItemID)itemId;

        this.isBalloonActive = true;
        this.balloonTimer = 0;

        craftedWheel.SetActive(false);
        craftedWheel.SetActive(false);
        needControllerSlots.SetActive(false);
        craftControllerSlots.SetActive(false);

        // If neither flag is set, both balloon children keep their last state.
        if (isCraftPanelOpen == true)
        {
            communicationBalloon.GetGO.SetActive(true);
            communicationBalloon.NeedGO.SetActive(false);
        }
        if (isNeedPanelOpen == true)
        {
            communicationBalloon.GetGO.SetActive(false);
            communicationBalloon.NeedGO.SetActive(true);
        }
        communicationBalloon.gameObject.SetActive(true);
        // Blocks new input until Update's timer ends. Clearing the wheel flags also lets
        // PlayerController resume jumping and interactions.
        this._enableCommunication = false;
        this.IsCircleOpened = false;
        this.IsCraftPanelOpen = false;
        this.IsNeedPanelOpen = false;
    }

    public void DeactivateBalloon()
    {
        // Same offline and online split as ActivateBalloon; PhotonTargets.All includes the owner,
        // so its own balloon hides too.
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnBalloonDeactivated();
        }
        else
        {
            PlayerBase.PhotonView.RPC("OnBalloonDeactivated", PhotonTargets.All);
        }
    }

    [PunRPC]
    public void OnBalloonDeactivated()
    {
        // Only hides the balloon; ItemRequest and the Get and Need children keep their values
        // until the next pick.
        communicationBalloon.gameObject.SetActive(false);
    }
}
