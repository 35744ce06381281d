/*
 * Runs the locally owned player's per-frame control. Update handles pause, interaction, cannon
 * use, carrying and dropping, stairs and jumping, and FixedUpdate moves the player sideways and
 * switches the jump animation when falling. The work itself is done by PlayerMove,
 * PlayerInteractions and PlayerCommunication, all taken from PlayerBase in Awake, and
 * PlayerCommunication.IsCircleOpened holds back actions whose buttons also pick wheel items. On
 * other clients' copies both loops return at once, and SerializeState carries animator values and
 * the marker position instead. playerIndication must be set by EnablePlayerMarker or in the
 * Inspector before the first Update that passes the early returns.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles player movement behavior
/// </summary>
[RequireComponent(typeof(PlayerInput))]
[RequireComponent(typeof(PlayerInteractions))]
public class PlayerController : MonoBehaviour
{
	#region Public Attributes
	/// <summary>
	/// While true, the Start button does not toggle pause.
	/// </summary>
	public bool isTutorialActive { get; set; }

    #endregion

    #region Private Attributes
    PlayerBase PlayerBase;
    private PlayerInput PlayerInput;
    private PlayerMove PlayerMove;
    private PlayerInteractions PlayerInteractions;
    private PlayerCommunication PlayerCommunication;

    private Rigidbody2D _rb;
    private Animator _animator;

    [Tooltip("Player color indicator")] public System.Collections.Generic.List<Transform> indications;
    [Tooltip("Ground check point")] public Transform groundCheck;
    [Tooltip("Ground check circle size")] public float groundCheckRadius;
    [Tooltip("Ground layer")] public LayerMask whatIsGround;
    public Transform playerIndication;
    #endregion

    #region Private Methods

	private void Awake()
    {
        // Every component is cached from PlayerBase, so PlayerBase must have its references ready
        // when this Awake runs.
        PlayerBase = GetComponent<global::PlayerBase>();
        PlayerInput = PlayerBase.PlayerInput;
        PlayerMove = PlayerBase.PlayerMove;
        PlayerInteractions = PlayerBase.PlayerInteractions;
        PlayerCommunication = PlayerBase.PlayerCommunication;

        _rb = PlayerBase.Rigidbody;
        _animator = PlayerBase.Animator;
    }

    /// <summary>
    /// Shows only the marker at index, tints its first child's sprite, and records it as
    /// playerIndication. For example, index 2 with four markers hides markers 0, 1 and 3.
    /// </summary>
    public void EnablePlayerMarker(int index, Color insideColor)
    {
        // An index past the end of the list leaves every marker and playerIndication as they were.
        if (index >= indications.Count)
            return;

        indications.ForEach(i => i.gameObject.SetActive(false));

        var indication = indications[index];
        indication.gameObject.SetActive(true);

        indication.GetChild(0).GetComponent<SpriteRenderer>().color = insideColor;
        playerIndication = indication;
    }

    private void Start()
    {
        // This is a global Physics2D setting: objects on layer 9 stop colliding with each other
        // anywhere, not only this player.
        Physics2D.IgnoreLayerCollision(9, 9, true);
    }

    private void Update()
    {
        // Remote copies skip all input; their animation arrives through SerializeState.
        if(PhotonNetwork.connectionState == ConnectionState.Connected && !PlayerBase.PhotonView.isMine)
            return;

        if (LevelManager.Instance.isGameOver)
        {
            return;
        }


        if (PlayerBase.PlayerInput.isDisabled)
        {
            return;
        }
        
        // Pause toggles only when no popup is up, no tutorial is active and the settings are
        // closed.
        if (PlayerInput.GetStartButton && !UIManager.Instance.popUpManger.AnyPopupIsActive && !isTutorialActive && !LevelMenuManager.Instance.Pause.SettingsOpen)
            LevelMenuManager.Instance.TogglePause();

        // While paused, nothing below runs, the jump animation update included.
        if (LevelMenuManager.Instance.Pause.IsGamePaused)
            return;

        // Runs before the IsBlocked check, so a blocked player's jump animation still updates.
        PlayerMove.UpdateJumpAnimation();
        if (PlayerInput.IsBlocked)
        {
            return;
        }

        // While a wheel is open, the action and cannon buttons pick balloon items instead of
        // interacting.
        if (PlayerInput.GetActionButtonDown || PlayerInput.KbGetActionButtonDown)
        {
            if (!PlayerCommunication.IsCircleOpened)
                PlayerInteractions.Interact();
        }

        if (PlayerInput.GetCannonButtonDown || PlayerInput.KbGetCannonButtonDown)
        {
            if (!PlayerCommunication.IsCircleOpened)
                PlayerInteractions.InteractWithCannon();
        }

        if (PlayerInteractions.IsCarrying)
        {
            // CanDrop is set only by a release while carrying, so a drop needs a fresh press after
            // the action button has been let go.
            if (PlayerInput.GetActionButtonUp || PlayerInput.KbGetActionButtonUp)
            {
                PlayerInteractions.CanDrop = true;
            }
            // The marker sits 1.3 units above the player while carrying and 0.6 units otherwise;
            // SerializeState sends its local position.
            playerIndication.position = new Vector3(transform.position.x, transform.position.y + 1.3f, transform.position.z);
        }
        else
        {
            playerIndication.position = new Vector3(transform.position.x, transform.position.y + 0.6f, transform.position.z);
        }   


        if (!PlayerMove.IsGrounded)
        {
            _animator.SetBool("JumpDown", true);
        }
        // Interact above has already run on the same press earlier in this frame.
        if (PlayerInput.GetActionButtonDown && PlayerInteractions.CanDrop && !PlayerCommunication.IsCircleOpened)
        {
            PlayerInteractions.DropItem();
        }

        if (PlayerInput.KbGetActionButtonDown && PlayerInteractions.CanDrop && !PlayerCommunication.IsCircleOpened)
        {
            PlayerInteractions.DropItem();
        }

        PlayerMove.ClimbStairs();

        // don't jump while the communcation button is pressed
        if(!PlayerCommunication.IsCircleOpened)
            PlayerMove.Jump();
    }

    private void FixedUpdate()
    {
        // Climbing stairs and disabled input also stop sideways movement here.
        if (PhotonNetwork.connectionState == ConnectionState.Connected && !PlayerBase.PhotonView.isMine)
            return;


        if (LevelManager.Instance.isGameOver)
        {
            return;
        }

        if (PlayerInput.IsBlocked)
        {
            return;
        }

        if (PlayerMove.IsClimbingStairs)
        {
            return;
        }

        if (PlayerBase.PlayerInput.isDisabled)
        {
            return;
        }

        // Move is called only when MoveX is nonzero, so it never sees a zero input.
        if (PlayerInput.MoveX != 0)
        {
            PlayerMove.Move();
        }

        if (_animator.GetBool("JumpUp"))
        {
            // Falling faster than 3 units a second swaps JumpUp for JumpDown.
            if (_rb.velocity.y < -3)
            {
                _animator.SetBool("JumpDown", true);
                _animator.SetBool("JumpUp", false);
            } else if (PlayerMove.IsGrounded && _rb.velocity.y == 0)
                _animator.SetBool("JumpUp", true);
        }
    }

    /// <summary>
    /// Enable player movement, e.g. after the tutorial
    /// </summary>
    public void EnableMovement()
    {
        // Clears the listed animator flags as input resumes.
        PlayerInput.IsBlocked = false;
        _animator.SetBool("Craft", false);
        _animator.SetBool("JumpDown", false);
        _animator.SetBool("StairsUp", false);
        _animator.SetBool("StairsDown", false);
        _animator.SetBool("CleaningCannon", false);
        _animator.SetBool("JumpUp", false);
        // On an online client that is not the master, input is blocked again if the game is
        // paused, and the pause menu is told input was not blocked before.
        if (PhotonNetwork.connectionState == ConnectionState.Connected && !PhotonNetwork.isMasterClient)
        {
            LevelMenuManager.Instance.Pause.WasPlayerInputBlocked = false;
            PlayerInput.IsBlocked = LevelMenuManager.Instance.Pause.IsGamePaused;
        }
    }
    #endregion

    /// <summary>
    /// Write and read order must match exactly: a Vector3, a float, then seven bools. Adding or
    /// reordering a value on one side only shifts every cast after it.
    /// </summary>
    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(playerIndication.localPosition);
            stream.SendNext(_animator.GetFloat("Walking"));
            stream.SendNext(_animator.GetBool("StairsUp"));
            stream.SendNext(_animator.GetBool("StairsDown"));
            stream.SendNext(_animator.GetBool("StairsIdle"));
            stream.SendNext(_animator.GetBool("Craft"));
            stream.SendNext(_animator.GetBool("JumpUp"));
            stream.SendNext(_animator.GetBool("JumpDown"));
            stream.SendNext(_animator.GetBool("CleaningCannon"));
        }
        else
        {
            playerIndication.localPosition = (Vector3)stream.ReceiveNext();
            _animator.SetFloat("Walking", (float)stream.ReceiveNext());
            _animator.SetBool("StairsUp", (bool)stream.ReceiveNext());
            _animator.SetBool("StairsDown", (bool)stream.ReceiveNext());
            _animator.SetBool("StairsIdle", (bool)stream.ReceiveNext());
            _animator.SetBool("Craft", (bool)stream.ReceiveNext());
            _animator.SetBool("JumpUp", (bool)stream.ReceiveNext());
            _animator.SetBool("JumpDown", (bool)stream.ReceiveNext());
            _animator.SetBool("CleaningCannon", (bool)stream.ReceiveNext());
        }
    }
}
