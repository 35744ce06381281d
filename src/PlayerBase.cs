/*
 * Central player component that requires the other player components via RequireComponent and
 * exposes them through cached properties. Awake fills the caches and, when connected, sets global
 * PUN send rates. Each property also fetches its component on first access if its cache is still
 * empty. Network state is streamed by forwarding OnPhotonSerializeView to three sub-components in
 * a fixed order. An RPC and a cheer-sound helper route calls to the interactions component and the
 * audio manager.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(PlayerInput))]
[RequireComponent(typeof(PlayerController))]
[RequireComponent(typeof(PlayerMove))]
[RequireComponent(typeof(PlayerInteractions))]
[RequireComponent(typeof(PlayerCommunication))]
[RequireComponent(typeof(PlayerName))]
public class PlayerBase : MonoBehaviour
{
    private PhotonView _phView;
    private PlayerInput _pInput;
    private PlayerController _pController;
    private PlayerMove _pMove;
    private PlayerName _playerName;
    private PlayerInteractions _pInteractions;
    private PlayerStatistics _pStatistics;
    private PlayerCommunication _pCommunication;
    private Rigidbody2D _rb;
    private Animator _anim;
    private SpriteRenderer _spr;
    private Collider2D _col;

    /// <summary>
    /// Both read through the PhotonView property, so they work even before Awake has cached the
    /// view.
    /// </summary>
    public int PlayerViewId => PhotonView.viewID;
    public int OwnerId => PhotonView.owner.ID;
    public int? SlotIndex { get; set; }
    public Color Color { get; set; }
    public RuntimeAnimatorController CheerCon { get; set; }

    public string PhotonPlayerName { get; set; }
    public int CharacterID { get; set; }
    public CharacterId CharacterId { get; set; }

    public bool isSinglePlayer { get; set; }

    /// <summary>
    /// This getter and the ones below use ??, so they call GetComponent only while the field is
    /// still null, for example when another script reads them before this Awake runs.
    /// </summary>
    public PhotonView PhotonView => _phView ?? (_phView = GetComponent<PhotonView>());

    private void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        _anim = GetComponent<Animator>();
        _spr = GetComponent<SpriteRenderer>();
        _col = GetComponent<Collider2D>();
        _phView = GetComponent<PhotonView>();
        _pInput = GetComponent<PlayerInput>();
        _pController = GetComponent<PlayerController>();
        _pMove = GetComponent<PlayerMove>();
        _pInteractions = GetComponent<PlayerInteractions>();
        _playerName = GetComponent<PlayerName>();

        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            // These are static PhotonNetwork settings (25 sends and 12 serialize passes per
            // second), so they apply to every networked object on this client, not just this
            // player. Offline, they keep whatever values they already had.
            PhotonNetwork.sendRate = 25;
            PhotonNetwork.sendRateOnSerialize = 12;
        }
    }

    public PlayerInput PlayerInput => _pInput ?? (_pInput = GetComponent<PlayerInput>());

    public PlayerController PlayerController => _pController ?? (_pController = GetComponent<PlayerController>());

    public PlayerMove PlayerMove => _pMove ?? (_pMove = GetComponent<PlayerMove>());

    /// <summary>
    /// Unlike Awake, which uses GetComponent, this fallback also searches child objects.
    /// </summary>
    public PlayerName PlayerName => _playerName ?? (_playerName = GetComponentInChildren<PlayerName>());

    public PlayerInteractions PlayerInteractions =>
        _pInteractions ?? (_pInteractions = GetComponent<PlayerInteractions>());

    /// <summary>
    /// Not cached in Awake and not among the required components, so it is fetched on first access
    /// and can be null.
    /// </summary>
    public PlayerStatistics PlayerStatistics => _pStatistics ?? (_pStatistics = GetComponent<PlayerStatistics>());

    public PlayerCommunication PlayerCommunication =>
        _pCommunication ?? (_pCommunication = GetComponent<PlayerCommunication>());

    public Rigidbody2D Rigidbody => _rb ?? (_rb = GetComponent<Rigidbody2D>());

    public Animator Animator => _anim ?? (_anim = GetComponent<Animator>());

    public SpriteRenderer SpriteRenderer => _spr ?? (_spr = GetComponent<SpriteRenderer>());

    public Collider2D Collider2D => _col ?? (_col = GetComponent<Collider2D>());

    /// <summary>
    /// PUN calls this to write state on the owner and read it on the other clients. The three
    /// sub-components must be visited in the same order on both sides, because the stream is read
    /// in the order it was written.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (PhotonNetwork.offlineMode || (PhotonNetwork.connectionState == ConnectionState.Disconnected)) return;

        // Uses the fields set in Awake directly rather than the lazy properties.
        _pController.SerializeState(stream, info);
        _pInteractions.SerializeState(stream, info);
        _pMove.SerializeState(stream, info);
        
    }

    /// <summary>
    /// RPC entry point that forwards to PlayerInteractions. PUN looks up PunRPC methods on the
    /// components of the PhotonView's GameObject, which is why it lives here.
    /// </summary>
    [PunRPC]
    public void GoDownStairs(bool ignoreCollision)
    {
        _pInteractions.GoDownStairs(ignoreCollision);
    }

    /// <summary>
    /// Picks an audio event name from CharacterId and plays it on this GameObject; an id without a
    /// case plays nothing.
    /// </summary>
    public void PlayCheerSound()
    {
        switch (CharacterId)
        {
            case CharacterId.Traitor:
                AudioManager.Instance.PlayEvent("Traitor_Cheer", gameObject);
                break;
            case CharacterId.Poet:
                AudioManager.Instance.PlayEvent("Poet_Cheer", gameObject);
                break;
            case CharacterId.Blacksmith:
                AudioManager.Instance.PlayEvent("Blacksmith_Cheer", gameObject);
                break;
            case CharacterId.Gypsy:
                AudioManager.Instance.PlayEvent("Gypsy_Cheer", gameObject);
                break;
            case CharacterId.Princess:
                AudioManager.Instance.PlayEvent("Princess_Cheer", gameObject);
                break;
            case CharacterId.Jester:
                AudioManager.Instance.PlayEvent("Jester_Cheer", gameObject);
                break;
            case CharacterId.Priest:
                AudioManager.Instance.PlayEvent("Priest_Cheer", gameObject);
                break;
            case CharacterId.Trainer:
                AudioManager.Instance.PlayEvent("Personal_Trainer_Cheer", gameObject);
                break;
            case CharacterId.Bard:
                AudioManager.Instance.PlayEvent("Bard_Cheer", gameObject);
                break;
            case CharacterId.Chef:
                AudioManager.Instance.PlayEvent("Chef_Cheer", gameObject);
                break;
            case CharacterId.MidgetOgre:
                AudioManager.Instance.PlayEvent("Midget_Ogre_Cheer", gameObject);
                break;
            case CharacterId.Waitress:
                AudioManager.Instance.PlayEvent("Waitress_Cheer", gameObject);
                break;
            case CharacterId.Babushka:
                AudioManager.Instance.PlayEvent("Babuska_Cheer", gameObject);
                break;
            case CharacterId.King:
                AudioManager.Instance.PlayEvent("King_Cheer", gameObject);
                break;
            case CharacterId.Savage:
                AudioManager.Instance.PlayEvent("Savage_Cheer", gameObject);
                break;
        }
    }
}
