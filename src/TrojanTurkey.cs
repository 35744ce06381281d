/*
 * A boss enemy that walks back and forth between two gates and periodically stops at its starting
 * point to release waves of regular enemies. Its behaviour is driven by the EnemyStates value that
 * Update switches on each frame; walking, spawning, being stuck in honey, dodging back to the
 * middle and the death sequence each set that state. Damage comes only from cannonball triggers
 * and honey flasks slow or stick it. Each loss of health raises Difficulty, which changes its
 * speed and wave selection. Offline every action runs locally. Online the master client decides
 * and broadcasts the results through RPCs, and OnPhotonSerializeView mirrors the state flags.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrojanTurkey : Enemy
{
    /// <summary>
    /// State saved when a cannonball hit is acted on at the centre, so SetToPreviousState can
    /// restore it afterwards.
    /// </summary>
    private EnemyStates previousState;
    public EnemyStates EnemyState { get; set; }
    public Image[] lifeBars;
    public CanvasGroup healthBarPanel;

    public TurkeyEndCinematics endCinematics;

    #region EnemyState

    public enum EnemyStates
    {
        isEnteringStage,
        isWalking,
        isSpawning,
        isDisabled,
        isHit,
        isStuck,
        isReturningToMiddle,
        none
    }

    #endregion

    #region Honey Movement

    /// <summary>
    /// Percentage of StartMoveSpeed used while standing on Beeswax, so 100 means no slowdown.
    /// </summary>
    [Range(1, 100)]public int slowMoveSpeed;
    /// <summary>
    /// Seconds spent stuck so far; Update compares it against slowEndTime.
    /// </summary>
    private float _slowTimer;
    public float slowEndTime;
    private bool _isStuck;
    private bool _isHoneyFloor;

    #endregion

    #region Dodge

    public int dodgeMoveSpeed;
    private bool _isDodging;
    public float dodgeEffectArea;

    #endregion

    #region Spawn

    private EnemyManager _enemyManager;
    private Enemy _basicRangedEnemy;
    private Enemy _basicMeleeEnemy;
    private Enemy _miniBossEnemy;
    private Enemy _specialEnemy;
    public TurkeyEnemyPreviewManager previewManager;
    private Gate _leftGate;
    private Gate _rightGate;
    /// <summary>
    /// Set once the current pass through _initialPosition has been handled, so one pass is not
    /// counted twice; cleared again once the boss is more than 0.2 units away.
    /// </summary>
    private bool _isSpawnDone;
    /// <summary>
    /// Alternates on each wave so that consecutive waves leave in opposite directions.
    /// </summary>
    private bool _isSpawnOnRight;
    private TrojanTurkeySpawnManager _spawnManager;
    private int[] _wave;
    /// <summary>
    /// Enemies of the current wave not yet instantiated; each spawn coroutine decrements it, and
    /// the one that brings it to zero resumes walking.
    /// </summary>
    private int _enemiesCount;
    private int _difficulty;
    private int enemySpawnIndex;

    /// <summary>
    /// Setting it also selects the wave index passed to the spawn manager and the entry of
    /// moveSpeeds, so both arrays must cover every value it reaches.
    /// </summary>
    public int Difficulty
    {
        get { return _difficulty; }
        set
        {
            _difficulty = value;
            enemySpawnIndex = value;
            ChangeMoveSpeed(value);
        }
    }

    #endregion

    #region MoveSpeed

    /// <summary>
    /// Walking speed for each Difficulty value; ChangeMoveSpeed indexes it directly.
    /// </summary>
    public float[] moveSpeeds;

    #endregion

    #region ParticleSystem

    public ParticleSystem walkingOnHoneyPart;
    public ParticleSystem hitByHoneyPart;
    public ParticleSystem[] smallBlackSmokePart;
    public ParticleSystem bigBlackSmokePart;
    public ParticleSystem woodenPart;

    #endregion

    #region Initial Setup

    private Vector3 _initialPosition;
    public Animator parcel;
    /// <summary>
    /// True while the next arrival at the centre should count towards centerIndex.
    /// </summary>
    private bool _isCenter = true;
    private int centerSpawnIndex;

    [Header("Center Spawn Index")]
    public int centerSpawnIndex1p;
    public int centerSpawnIndex2p;
    public int centerSpawnIndex3p;
    public int centerSpawnIndex4p;

    /// <summary>
    /// Passes through the centre counted since the last wave; a wave starts when it reaches
    /// centerSpawnIndex.
    /// </summary>
    private int centerIndex;

    #endregion

    #region Special Cases

    private bool _wasHit;
    private bool _isWalkSoundPlaying;

    #endregion

    #region DEath Animation

    public GameObject[] deadPieces;
    public GameObject explosionAnimation;

    #endregion

    public override void Awake()
    {
        // Adds 100 to the manager's enemy count. It also finds both gates and picks the physical
        // collider before Start reads them; if several gates share a side, or several non-trigger
        // colliders exist, the last one found is kept.
        base.Awake();
        _enemyManager = FindObjectOfType<EnemyManager>();
        _spawnManager = GetComponent<TrojanTurkeySpawnManager>();
        _enemyManager.EnemiesCount += 100;
        // The sprite stays hidden until the parcel opens in EnterStageCoroutine or
        // SkipIntroCoroutine.
        Spr.enabled = false;
        previewManager.turkey = this;
        var gates = FindObjectsOfType(typeof(Gate)) as Gate[];
        for (var index = 0; index < gates.Length; index++)
        {
            if (gates[index].rightGate)
            {
                _rightGate = gates[index];
            }
            else
            {
                _leftGate = gates[index];
            }
        }

        var cols = GetComponents<Collider2D>();
        foreach (var t in cols)
        {
            if (!t.isTrigger)
            {
                Col = t;
            }
        }

        IsFacingLeft = false;
    }

    public override void Start()
    {
        base.Start();
        ForceStart(IsFacingLeft, transform);
        EnemyState = EnemyStates.isEnteringStage;
        // Get Enemies
        _basicRangedEnemy = _enemyManager.basicRangedPrefab.GetComponent<Enemy>();
        _basicMeleeEnemy = _enemyManager.basicMeleePrefab.GetComponent<Enemy>();
        _miniBossEnemy = _enemyManager.miniBossPrefab.GetComponent<Enemy>();
        _specialEnemy = _enemyManager.specialPrefab.GetComponent<Enemy>();
        UIManager.Instance.enemiesCheer.Add(_specialEnemy.gameObject);
        UIManager.Instance.enemiesCheer.Add(_basicMeleeEnemy.gameObject);
        UIManager.Instance.enemiesCheer.Add(_basicRangedEnemy.gameObject);
        UIManager.Instance.enemiesCheer.Add(_miniBossEnemy.gameObject);
        // Get Initial Position
        _initialPosition = Tr.position;
        SetCenterIndex();
    }

    /// <summary>
    /// Chooses how many passes through the centre happen between waves, from the local character
    /// count offline or the room's maximum online. A count of 0 falls into the two-player branch,
    /// and a count above four leaves centerSpawnIndex at its previous value, 0 by default, which
    /// makes every pass start a wave.
    /// </summary>
    private void SetCenterIndex()
    {
        var numOfPlayers = PhotonNetwork.connectionState == ConnectionState.Disconnected
            ? GameManager.Instance.selectedCharacters.Count
            : PhotonNetwork.room.MaxPlayers;

        if (numOfPlayers == 1)
        {
            centerSpawnIndex = centerSpawnIndex1p;
        }
        else if (numOfPlayers <= 2)
        {
            centerSpawnIndex = centerSpawnIndex2p;
        }
        else if (numOfPlayers == 3)
        {
            centerSpawnIndex = centerSpawnIndex3p;
        }
        else if (numOfPlayers == 4)
        {
            centerSpawnIndex = centerSpawnIndex4p;
        }
    }

    /// <summary>
    /// The walk sound is started only once per walking period through _isWalkSoundPlaying. Every
    /// other state stops it and clears the flag, so returning to isWalking starts it again.
    /// </summary>
    private void Update()
    {
        switch (EnemyState)
        {
            case EnemyStates.isEnteringStage:
                break;
            case EnemyStates.isSpawning:
                AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
                _isWalkSoundPlaying = false;
                break;
            case EnemyStates.isWalking:
                Walk();
                if (!_isWalkSoundPlaying)
                {
                    AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
                    AudioManager.Instance.PlayEvent("TrojanTurkey_Move", gameObject);
                    _isWalkSoundPlaying = true;
                }

                break;
            case EnemyStates.isStuck:
                // Being stuck lasts slowEndTime seconds. Afterwards the speed is rebuilt from
                // StartMoveSpeed with the sign of the facing, but the state stays isStuck until
                // something else changes it, such as ReturningToNormal.
                if (_isStuck)
                {
                    AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
                    _isWalkSoundPlaying = false;
                    _slowTimer += Time.deltaTime;
                    if (_slowTimer >= slowEndTime)
                    {
                        _isStuck = false;
                        _slowTimer = 0.0f;
                        moveSpeed = IsFacingLeft ? -StartMoveSpeed : StartMoveSpeed;
                        Anim.SetTrigger("isUnstuck");
                        AudioManager.Instance.StopEvent("TrojanTurkey_Honey_Stuck", 1);
                        AudioManager.Instance.PlayEvent("TrojanTurkey_Honey_Unstuck", gameObject);
                    }
                }
                break;
            case EnemyStates.isReturningToMiddle:
                ReturnToMiddle();
                break;
            case EnemyStates.none:
                AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
                _isWalkSoundPlaying = false;
                break;
            case EnemyStates.isHit:
                AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
                _isWalkSoundPlaying = false;
                break;
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        // Keeps the parcel drawn 5 orders above the boss sprite, after the base class has updated
        // the sprite's order.
        parcel.GetComponent<SpriteRenderer>().sortingOrder = Spr.sortingOrder + 5;
    }

    public void SkippedIntro()
    {
        StartCoroutine(SkipIntroCoroutine());
    }

    /// <summary>
    /// Short version of the intro: the boss is shown, its health bar fades in and it starts walking
    /// at once, while the parcel fades out after 1.5 s.
    /// </summary>
    IEnumerator SkipIntroCoroutine()
    {
        AudioManager.Instance.PlayEvent("Trojan_Turkey_Open_Gift", gameObject);
        parcel.SetBool("isUnpack", true);
        TurnOn();
        Spr.enabled = true;
        parcel.GetComponent<SpriteRenderer>().DOFade(0.0f, 1.5f).SetDelay(1.5f);
        yield return new WaitForSeconds(1.5f);
        Anim.enabled = true;
        Anim.SetTrigger("isAngry");
        EnemyState = EnemyStates.isWalking;
    }

    public void EnterStage()
    {
        StartCoroutine(EnterStageCoroutine());
    }

    /// <summary>
    /// Opens the parcel and shows the sprite with its animator off, then fades the parcel; it
    /// leaves the state at isEnteringStage, so TurnOn or SkippedIntro must follow to start walking.
    /// </summary>
    IEnumerator EnterStageCoroutine()
    {
        yield return new WaitForSeconds(1.0f);
        parcel.SetBool("isUnpack", true);
        Spr.enabled = true;
        Anim.enabled = false;
        yield return new WaitForSeconds(1.5f);
        parcel.GetComponent<SpriteRenderer>().DOFade(0.0f, 1.5f);
    }

    public void TurnOn()
    {
        EnemyState = EnemyStates.isWalking;
        healthBarPanel.DOFade(1.0f, 1.5f).SetDelay(1.0f);
    }

    /// <summary>
    /// Runs each walking frame. It checks for bullets to dodge, moves at moveSpeed and turns back
    /// within 2.5 units of the gate it is heading for. It also handles arrival at the centre, where
    /// it dies, counts a pass, starts a wave or reacts to a stored hit.
    /// </summary>
    private void Walk()
    {
        Anim.SetBool("isWalking", true);
        Dodge();
        Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);

        if (IsFacingLeft)
        {
            if (Vector3.Distance(Tr.position, _leftGate.transform.position) < 2.5f)
            {
                IsFacingLeft = false;
                Turn();
            }
        }
        else
        {
            if (Vector3.Distance(Tr.position, _rightGate.transform.position) < 2.5f)
            {
                IsFacingLeft = true;
                Turn();
            }
        }

        // Arrival uses a 0.1 tolerance while leaving uses 0.2. The gap keeps a boss hovering near
        // the point from toggling _isSpawnDone every frame.
        if (Vector3.Distance(Tr.position, _initialPosition) < 0.1f && !_isSpawnDone)
        {
            // Health reaching zero only sets IsDead; the death sequence starts here, the next time
            // the boss reaches the centre.
            if (IsDead)
            {
                StartCoroutine(DeathPieces());
            }
            else
            {
                _isSpawnDone = true;
                if (_isCenter)
                {
                    centerIndex++;
                    _isCenter = false;
                }

                // Example with centerSpawnIndex 2: the first pass raises centerIndex to 1 and
                // nothing happens, and the second raises it to 2, resets it to 0 and starts a
                // wave.
                if (centerIndex >= centerSpawnIndex)
                {
                    centerIndex = 0;
                    GetWave();
                }

                // A cannonball hit is acted on only at the centre. GetWave may already have run
                // just above, so previousState can be isSpawning as well as isWalking.
                if (_wasHit)
                {
                    previousState = EnemyState;
                    EnemyState = EnemyStates.isHit;
                    Anim.SetTrigger("isAngry");
                    Anim.SetBool("isWalking", false);
                    Anim.SetBool("isSpawning", false);
                    AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
                    _isWalkSoundPlaying = false;
                    AudioManager.Instance.PlayEvent("TrojanTurkey_Angry", gameObject);
                    Rb.velocity = Vector2.zero;
                    _wasHit = false;
                }
            }
        }

        if (Vector3.Distance(Tr.position, _initialPosition) > 0.2f && _isSpawnDone)
        {
            _isSpawnDone = false;
            _isCenter = true;
        }
    }

    private void Dodge()
    {
        var position = Tr.position;
        // A cast of radius dodgeEffectArea centred 3 units above the boss, with a zero direction,
        // so it only tests overlap at that spot. Every overlapping Bullet triggers DodgeBullet, so
        // several bullets mean several dodge calls in one frame.
        var hits = Physics2D.CircleCastAll(new Vector3(position.x, Tr.position.y + 3.0f, Tr.position.z), dodgeEffectArea,
            Vector2.zero);
        foreach (var t in hits)
        {
            if (t.transform.GetComponent<Bullet>())
            {
                EnemyState = EnemyStates.isReturningToMiddle;
                DodgeBullet();
            }
        }
    }

    private void Turn()
    {
        // Reverses direction by negating the current speed, so any honey slowdown or dodge speed
        // is kept with the opposite sign.
        moveSpeed *= -1.0f;
        Spr.flipX = !Spr.flipX;
    }

    /// <summary>
    /// Resumes walking unless honey still holds the boss.
    /// </summary>
    public void ReturningToNormal()
    {
        if (!_isStuck)
        {
            EnemyState = EnemyStates.isWalking;
        }
    }

    #region Spawn

    /// <summary>
    /// Stops the boss, fetches the next wave for the current difficulty and spawns it. It then
    /// faces the boss the opposite way from the previous wave: the first wave faces left, the
    /// second right and so on. The new speed keeps its magnitude.
    /// </summary>
    private void GetWave()
    {
        Rb.velocity = Vector2.zero;
        EnemyState = EnemyStates.isSpawning;
        _wave = _spawnManager.GetWave(enemySpawnIndex);
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            CreatePreview(_wave);
        }
        else
        {
            CreatePreviewOnline(_wave);
        }

        if (_isSpawnOnRight)
        {
            moveSpeed = Mathf.Abs(moveSpeed);
            Spr.flipX = true;
            _isSpawnOnRight = false;
            IsFacingLeft = false;
        }
        else
        {
            moveSpeed = -Mathf.Abs(moveSpeed);
            Spr.flipX = false;
            _isSpawnOnRight = true;
            IsFacingLeft = true;
        }
        Anim.SetTrigger("isGoingToSpawn");
        Anim.SetBool("isWalking", false);

        AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
        AudioManager.Instance.PlayEvent("TrojanTurkey_Idle", gameObject);
        _isWalkSoundPlaying = false;
    }

    /// <summary>
    /// Each wave entry is a count by type: 0 ranged, 1 melee, 2 mini boss, 3 special. Each type
    /// gets its own spawn coroutine. The counters are raised after the coroutines start, which is
    /// early enough because each coroutine waits a second before its first decrement.
    /// </summary>
    private void CreatePreview(int[] wave)
    {
        if (wave[0] > 0)
        {
            InstantiateEnemies(_basicRangedEnemy, wave[0]);
        }

        if (wave[1] > 0)
        {
            InstantiateEnemies(_basicMeleeEnemy, wave[1]);
        }

        if (wave[2] > 0)
        {
            InstantiateEnemies(_miniBossEnemy, wave[2]);
        }

        if (wave[3] > 0)
        {
            InstantiateEnemies(_specialEnemy, wave[3]);
        }

        _enemyManager.EnemiesCount += wave[0];
        _enemyManager.EnemiesCount += wave[1];
        _enemyManager.EnemiesCount += wave[2];
        _enemyManager.EnemiesCount += wave[3];

        if (wave[0] > 0)
        {
            _enemyManager.enemiesAlive += wave[0];
            _enemiesCount += wave[0];
        }

        if (wave[1] > 0)
        {
            _enemyManager.enemiesAlive += wave[1];
            _enemiesCount += wave[1];
        }

        if (wave[2] > 0)
        {
            _enemyManager.enemiesAlive += wave[2];
            _enemiesCount += wave[2];
        }

        if (wave[3] > 0)
        {
            _enemyManager.enemiesAlive += wave[3];
            _enemiesCount += wave[3];
        }
    }

    /// <summary>
    /// Same as CreatePreview, but only the master client spawns and counts; other clients get the
    /// enemies through Photon instantiation and the OnEnemySpawned RPC.
    /// </summary>
    private void CreatePreviewOnline(int[] wave)
    {
        if(PhotonNetwork.isMasterClient == false)
            return;
        
        if (wave[0] > 0)
        {
            InstantiateEnemies(_basicRangedEnemy, wave[0]);
        }

        if (wave[1] > 0)
        {
            InstantiateEnemies(_basicMeleeEnemy, wave[1]);
        }

        if (wave[2] > 0)
        {
            InstantiateEnemies(_miniBossEnemy, wave[2]);
        }

        if (wave[3] > 0)
        {
            InstantiateEnemies(_specialEnemy, wave[3]);
        }

        _enemyManager.EnemiesCount += wave[0];
        _enemyManager.EnemiesCount += wave[1];
        _enemyManager.EnemiesCount += wave[2];
        _enemyManager.EnemiesCount += wave[3];

        if (wave[0] > 0)
        {
            _enemyManager.enemiesAlive += wave[0];
            _enemiesCount += wave[0];
        }

        if (wave[1] > 0)
        {
            _enemyManager.enemiesAlive += wave[1];
            _enemiesCount += wave[1];
        }

        if (wave[2] > 0)
        {
            _enemyManager.enemiesAlive += wave[2];
            _enemiesCount += wave[2];
        }

        if (wave[3] > 0)
        {
            _enemyManager.enemiesAlive += wave[3];
            _enemiesCount += wave[3];
        }
    }

    public void InstantiateEnemies(Enemy enemy, int quantity)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(SpawnEnemyCoroutine(enemy, quantity));
        }
        else
        {
            if (PhotonNetwork.isMasterClient == false)
                return;
            StartCoroutine(SpawnEnemyCoroutineOnline(enemy, quantity));
        }
    }

    /// <summary>
    /// Waits, plays the spawn animation, then drops each enemy 2 units above the boss, tweens it
    /// down to a random height between -1.45 and -1.85 and sends it toward the gate the boss faces,
    /// with 0.6–1.5 s between spawns. Several types run concurrently, and walking resumes only in
    /// the coroutine that leaves _enemiesCount at zero or below.
    /// </summary>
    private IEnumerator SpawnEnemyCoroutine(Enemy enemy, int quantity)
    {
        yield return new WaitForSeconds(1.0f);
        AudioManager.Instance.StopEvent("TrojanTurkey_Idle", 1, gameObject);
        Anim.SetBool("isSpawning", true);
        AudioManager.Instance.PlayEvent("TrojanTurkey_Spawn_Grunt", gameObject);
        yield return new WaitForSeconds(1f);
        var waveIndex = 0;
        while (waveIndex < quantity)
        {
            AudioManager.Instance.PlayEvent("TrojanTurkey_Spawn_Enemies", gameObject);
            var enemyGo = Instantiate(enemy.gameObject);
            FindObjectOfType<LevelStatistics>().AddEnemiesToTurkey();
            enemyGo.transform.localPosition = new Vector3(Tr.position.x, Tr.position.y + 2.0f, Tr.position.z);
            var randomHeight = Random.Range(-1.45f, -1.85f);
            enemyGo.transform.DOMoveY(randomHeight, 0.5f);
            if (IsFacingLeft)
            {
                enemyGo.GetComponent<Enemy>().ForceStart(IsFacingLeft, _leftGate.transform);
            }
            else
            {
                enemyGo.GetComponent<Enemy>().ForceStart(IsFacingLeft, _rightGate.transform);
            }

            var randomTime = Random.Range(0.6f, 1.5f);
            waveIndex++;
            _enemiesCount--;
            yield return new WaitForSeconds(randomTime);
        }

        if (_enemiesCount <= 0)
        {
            EnemyState = EnemyStates.isWalking;
            _isSpawnDone = true;
            Anim.SetBool("isSpawning", false);
            Anim.SetBool("isWalking", true);
            AudioManager.Instance.StopEvent("TrojanTurkey_Spawn_Grunt", 1, gameObject);
        }

        AudioManager.Instance.StopEvent("TrojanTurkey_Idle", 1, gameObject);
    }
    
    /// <summary>
    /// Online variant run by the master only. It waits a random delay r minus 0.5 s, starts the
    /// spawn animation, waits r again, then creates each enemy as a scene object at the origin.
    /// Placement is left to the OnEnemySpawned RPC so that every client positions it the same way.
    /// </summary>
    private IEnumerator SpawnEnemyCoroutineOnline(Enemy enemy, int quantity)
    {
        string prefabName = PUN_PrefabFinder.FindEnemy(enemy.enemyId);
        float randomTimeToSpawn = Random.Range(0.5f, 2.5f);
       
        yield return new WaitForSeconds(randomTimeToSpawn-0.5f);
        Anim.SetBool("isSpawning", true);
        yield return new WaitForSeconds(randomTimeToSpawn);
        var waveIndex = 0;
        while (waveIndex < quantity)
        {
            GameObject enemyGo = PhotonNetwork.InstantiateSceneObject(prefabName, Vector3.zero, Quaternion.identity, 0, null);
            int enemyViewId = enemyGo.GetComponent<Enemy>().PhotonView.viewID;
            FindObjectOfType<LevelStatistics>().AddEnemiesToTurkey();
            var randomTime = Random.Range(0.6f, 1.5f);
            
            PhotonView.RPC("OnEnemySpawned", PhotonTargets.All, enemyViewId);
            
            waveIndex++;
            _enemiesCount--;
            yield return new WaitForSeconds(randomTime);
        }

        if (_enemiesCount <= 0)
        {
            EnemyState = EnemyStates.isWalking;
            _isSpawnDone = true;
            Anim.SetBool("isSpawning", false);
            Anim.SetBool("isWalking", true);
        }
    }
    
    /// <summary>
    /// Runs on every client. It finds the new enemy by view id, places it above the boss, drops it
    /// to a random height and sends it toward the gate on the side the boss faces locally.
    /// </summary>
    [PunRPC]
    public void OnEnemySpawned(int enemyViewId)
    {
        var enemy = (Enemy)PUN_PhotonObjectFinder.FindViewWithComponent<Enemy>(enemyViewId);
        
        enemy.transform.localPosition = new Vector3(Tr.position.x, Tr.position.y + 2.0f, Tr.position.z);
        var randomHeight = Random.Range(-1.45f, -1.85f);
        enemy.transform.DOMoveY(randomHeight, 0.5f);
        if (IsFacingLeft)
        {
            enemy.ForceStart(IsFacingLeft, _leftGate.transform);
        }
        else
        {
            enemy.ForceStart(IsFacingLeft, _rightGate.transform);
        }
    }
    
    #endregion

    #region HoneyFlask

    /// <summary>
    /// Offline the hit is applied directly. Online only the master reacts and sends the flask's
    /// view id so that every client resolves the same flask.
    /// </summary>
    private void FlaskHit(HoneyFlaskBullet honeyFlask)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnHoneyFlaskHit(honeyFlask);
        }
        else
        {
            if (PhotonNetwork.isMasterClient == false)
                return;

            int viewId = honeyFlask.BulletViewId;

            PhotonView.RPC("OnHoneyFlaskHit", PhotonTargets.All, viewId);
        }
    }

    [PunRPC]
    public void OnHoneyFlaskHit(int flaskId)
    {
        var honeyFlask = (HoneyFlaskBullet)PUN_PhotonObjectFinder.FindViewWithComponent<HoneyFlaskBullet>(flaskId);
        OnHoneyFlaskHit(honeyFlask);
    }
    /// <summary>
    /// The timer is reset on every hit, so a second flask while stuck extends the stuck time
    /// without repeating the stun, statistic or sound.
    /// </summary>
    public void OnHoneyFlaskHit(HoneyFlaskBullet honeyflask)
    {
        _slowTimer = 0.0f;
        hitByHoneyPart.Play();
        honeyflask.BulletHit();
        if (_isStuck)
            return;

        Rb.velocity = Vector2.zero;
        _isStuck = true;
        FindObjectOfType<LevelStatistics>().AddStunToTurkey();
        EnemyState = EnemyStates.isStuck;
        AudioManager.Instance.PlayEvent("TrojanTurkey_Honey_Stuck", gameObject);
        Anim.SetTrigger("isHitByHoney");
        honeyflask.DestroySelf(3.0f);
    }

    #endregion

    #region BuffsAndDebuffs

    /// <summary>
    /// Ignores the percentage and simply restores the normal signed speed and clears the honey
    /// floor effect.
    /// </summary>
    public override void BuffedMoveSpeed(float percentage)
    {
        moveSpeed = IsFacingLeft ? -StartMoveSpeed : StartMoveSpeed;
        _isHoneyFloor = false;
        walkingOnHoneyPart.Stop();
    }

    #endregion

    #region HelperMethods

    /// <summary>
    /// Moves at the current speed, which OnBulletDodged set, until within 0.2 of the centre, then
    /// restores normal speed and walking.
    /// </summary>
    private void ReturnToMiddle()
    {
        Rb.velocity = new Vector2(moveSpeed, Rb.velocity.y);
        if (Vector3.Distance(Tr.position, _initialPosition) <= 0.2f)
        {
            moveSpeed = IsFacingLeft ? -StartMoveSpeed : StartMoveSpeed;
            EnemyState = EnemyStates.isWalking;
        }
    }

    private void DodgeBullet()
    {
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected) 
        {
            OnBulletDodged();
        }
        else 
        {
            if(PhotonNetwork.isMasterClient == false)
                return;
			
            PhotonView.RPC("OnBulletDodged", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Turns the boss to face the centre; a boss exactly at the centre's x keeps its facing. While
    /// stuck nothing else happens. On honey only the particle is aimed to the new facing and the
    /// speed stays slowed. Otherwise the boss rushes back at dodgeMoveSpeed and a dodge is
    /// recorded.
    /// </summary>
    [PunRPC]
    public void OnBulletDodged() 
    {
        if (Tr.position.x < _initialPosition.x)
        {
            if (IsFacingLeft)
            {
                Turn();
                IsFacingLeft = false;
            }
        }
        else if (Tr.position.x > _initialPosition.x)
        {
            if (!IsFacingLeft)
            {
                Turn();
                IsFacingLeft = true;
            }
        }

        if (_isStuck)
            return;

        if (_isHoneyFloor)
        {
            walkingOnHoneyPart.Play();
            var offset = IsFacingLeft ? 0.5f : -0.5f;
            var angle = IsFacingLeft ? -154 : -26;
            walkingOnHoneyPart.transform.eulerAngles = new Vector3(angle,
                walkingOnHoneyPart.transform.eulerAngles.y,
                walkingOnHoneyPart.transform.eulerAngles.z);
            walkingOnHoneyPart.transform.localPosition = new Vector3(offset,
                walkingOnHoneyPart.transform.localPosition.y, walkingOnHoneyPart.transform.localPosition.z);
            return;
        }
        else
        {
            moveSpeed = IsFacingLeft ? -dodgeMoveSpeed : dodgeMoveSpeed;
        }
        FindObjectOfType<LevelStatistics>().AddDodgeToTurkey();
    }

    #endregion

    #region Damage

    /// <summary>
    /// Offline the damage is applied directly. Online the master sends it through the server so all
    /// clients apply it in the same order.
    /// </summary>
    public void LoseHealth()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnHealthLost();
        }
        else
        {
            if (PhotonNetwork.isMasterClient == false)
                return;
            PhotonView.RPC("OnHealthLost", PhotonTargets.AllViaServer);
        }
    }

    [PunRPC]
    public void OnHealthLost()
    {
        // Each call removes one point and empties the matching life bar, so lifeBars needs at
        // least as many entries as the starting health. Reaching 4 and 2 each raises Difficulty
        // and switches the smoke and music stage. At 0 every living enemy pre-surrenders and
        // IsDead is set.
        AudioManager.Instance.PlayEvent("TrojanTurkey_Hit", gameObject);
        if (currentHP <= 0)
            return;
        currentHP -= 1;
        lifeBars[currentHP].DOFillAmount(0.0f, 0.5f);
        if (currentHP == 4)
        {
            AudioManager.Instance.PlayEvent("TrojanTurkey_Stage02", gameObject);
            Difficulty += 1;
            Anim.SetInteger("lifeIndex", 2);
            for (var t = 0; t < smallBlackSmokePart.Length; t++)
            {
                smallBlackSmokePart[t].Play();
            }
        }
        else if (currentHP == 2)
        {
            AudioManager.Instance.StopEvent("TrojanTurkey_Stage02", 2, gameObject);
            AudioManager.Instance.PlayEvent("TrojanTurkey_Stage03", gameObject);
            Difficulty += 1;
            Anim.SetInteger("lifeIndex", 1);
            for (var t = 0; t < smallBlackSmokePart.Length; t++)
            {
                smallBlackSmokePart[t].Stop();
            }

            bigBlackSmokePart.Play();
        }

        if (currentHP <= 0)
        {
            var allEnemies = FindObjectsOfType(typeof(Enemy)) as Enemy[];
            foreach (var enemy in allEnemies)
            {
                if (!enemy.IsDead)
                {
                    enemy.PreSurrender();
                }
            }

            IsDead = true;
        }
    }

    /// <summary>
    /// Left empty together with the overrides below, so the base damage and death paths do nothing;
    /// health changes only through LoseHealth.
    /// </summary>
    public override void Death()
    {
    }

    [PunRPC]
    public override void TakeDamage(int hpLost, int shotId)
    {
    }

    [PunRPC]
    public override void TakeDamage(int damage, PlayerShot shot)
    {
    }

    #endregion

    #region DeathAnimation

    /// <summary>
    /// Disables the boss, plays the death animation for 2 s, then hides the sprite and throws each
    /// piece. Each piece hops up 4 units and lands, bounces 0.5 units, and spins two turns over 0.7
    /// s, all chained by delays. Pieces after the first also drift sideways by a random whole
    /// number from -5 to 4.
    /// </summary>
    IEnumerator DeathPieces()
    {
        EnemyState = EnemyStates.isDisabled;
        AudioManager.Instance.StopEvent("TrojanTurkey_Move", 2, gameObject);
        AudioManager.Instance.StopEvent("TrojanTurkey_Stage03", 2, gameObject);
        AudioManager.Instance.PlayEvent("TrojanTurkey_Death", gameObject);
        Rb.velocity = Vector2.zero;
        Anim.SetTrigger("isDead");
        yield return new WaitForSeconds(2.0f);
        Spr.enabled = false;
        for (var index = 0; index < deadPieces.Length; index++)
        {
            var randomXPos = Random.Range(-5, 5);
            var currentYPos = deadPieces[index].transform.localPosition.y;

            deadPieces[index].SetActive(true);

            if (index != 0)
            {
                deadPieces[index].transform.DOLocalMoveX(deadPieces[index].transform.localPosition.x + randomXPos,
                    1.1f);
            }

            deadPieces[index].transform
                .DOLocalMoveY(deadPieces[index].transform.localPosition.y + 4.0f, 0.35f)
                .SetEase(Ease.OutQuad);
            deadPieces[index].transform.DOLocalMoveY(currentYPos, 0.35f)
                .SetEase(Ease.InQuad)
                .SetDelay(0.35f);

            deadPieces[index].transform
                .DOLocalMoveY(deadPieces[index].transform.localPosition.y + 0.5f, 0.15f)
                .SetEase(Ease.OutQuad)
                .SetDelay(0.7f);
            deadPieces[index].transform.DOLocalMoveY(currentYPos, 0.15f)
                .SetEase(Ease.InQuad)
                .SetDelay(0.85f);

            deadPieces[index].transform.DORotate(
                new Vector3(0.0f, 0.0f, deadPieces[index].transform.eulerAngles.z + (360.0f * 2.0f)),
                0.7f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        }

        explosionAnimation.SetActive(true);
        bigBlackSmokePart.Stop();
        // Remaining living enemies surrender as the explosion starts; two seconds later the end
        // cinematic runs and every Beeswax trap is disabled.
        var allEnemies = FindObjectsOfType(typeof(Enemy)) as Enemy[];
        foreach (var t in allEnemies)
        {
            if (!t.IsDead)
            {
                t.Surrender();
            }
        }

        yield return new WaitForSeconds(2);
        endCinematics.TurkeyDied();
        healthBarPanel.DOFade(0, 1.5f);
        var allFireTraps = FindObjectsOfType(typeof(Beeswax)) as Beeswax[];
        foreach (var t in allFireTraps)
        {
            t.Disabled();
        }
    }
    #endregion


    /// <summary>
    /// Example: with moveSpeeds {2, 3, 4} and Difficulty 1, StartMoveSpeed becomes 3 and moveSpeed
    /// becomes -3 when facing left.
    /// </summary>
    private void ChangeMoveSpeed(int difficulty)
    {
        StartMoveSpeed = moveSpeeds[difficulty];
        moveSpeed = IsFacingLeft ? -moveSpeeds[difficulty] : moveSpeeds[difficulty];
    }

    #region Triggers

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Bullet>())
        {
            // A cannonball costs one health point and sets _wasHit for Walk to act on at the
            // centre. If the boss was stuck in honey it is freed at once with normal speed and
            // left in state none.
            if (other.GetComponent<CannonBallBullet>())
            {
                _isWalkSoundPlaying = false;
                var bullet = other.GetComponent<CannonBallBullet>();
                bullet.BulletHit();
                LoseHealth();
                _wasHit = true;
                woodenPart.Play();
                if (EnemyState != EnemyStates.isStuck)
                {
                    Anim.SetTrigger("isHit");
                }

                if (_isStuck)
                {
                    _isStuck = false;
                    _slowTimer = 0.0f;
                    EnemyState = EnemyStates.none;
                    if (Spr.flipX)
                    {
                        moveSpeed = StartMoveSpeed * -1;
                    }
                    else
                    {
                        moveSpeed = StartMoveSpeed;
                    }

                    moveSpeed = IsFacingLeft ? -StartMoveSpeed : StartMoveSpeed;
                    Anim.SetTrigger("isUnstuck");
                    AudioManager.Instance.StopEvent("TrojanTurkey_Honey_Stuck", 1, gameObject);
                    AudioManager.Instance.PlayEvent("TrojanTurkey_Honey_Unstuck", gameObject);
                }
            }
            else if (other.GetComponent<HoneyFlaskBullet>())
            {
                AudioManager.Instance.StopEvent("TrojanTurkey_Move", 3, gameObject);
                _isWalkSoundPlaying = false;
                var bullet = other.GetComponent<HoneyFlaskBullet>();
                FlaskHit(bullet);
            }
        }
    }

    /// <summary>
    /// Re-applied every frame on Beeswax. Example: StartMoveSpeed 4 and slowMoveSpeed 25 give a
    /// speed of 1, or -1 when facing left.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<Beeswax>())
        {
            _isHoneyFloor = true;
            if (!_isHoneyFloor) return;
            moveSpeed = IsFacingLeft
                ? -StartMoveSpeed * (slowMoveSpeed * 0.01f)
                : StartMoveSpeed * (slowMoveSpeed * 0.01f);
        }
    }

    /// <summary>
    /// Leaving the Beeswax restores the full signed speed.
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<Beeswax>())
        {
            _isHoneyFloor = false;
            moveSpeed = IsFacingLeft ? -StartMoveSpeed : StartMoveSpeed;
            walkingOnHoneyPart.Stop();
        }
    }

    #endregion

    #region Photon

    #region Serialization

    /// <summary>
    /// Writes and reads must keep the same order and types: nine state values, then three animator
    /// parameters.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);

        if (stream.isWriting)
        {
            stream.SendNext(EnemyState);
            stream.SendNext(IsFacingLeft);
            stream.SendNext(IsDead);
            stream.SendNext(_isHoneyFloor);
            stream.SendNext(_isDodging);
            stream.SendNext(_isStuck);
            stream.SendNext(_isSpawnDone);
            stream.SendNext(_isCenter);
            stream.SendNext(_wasHit);

            stream.SendNext(Anim.GetInteger("lifeIndex"));
            stream.SendNext(Anim.GetBool("isSpawning"));
            stream.SendNext(Anim.GetBool("isWalking"));
        }
        else
        {
            EnemyState = (EnemyStates)stream.ReceiveNext();
            IsFacingLeft = (bool)stream.ReceiveNext();
            IsDead = (bool)stream.ReceiveNext();
            _isHoneyFloor = (bool)stream.ReceiveNext();
            _isDodging = (bool)stream.ReceiveNext();
            _isStuck = (bool)stream.ReceiveNext();
            _isSpawnDone = (bool)stream.ReceiveNext();
            _isCenter = (bool)stream.ReceiveNext();
            _wasHit = (bool)stream.ReceiveNext();

            Anim.SetInteger("lifeIndex", (int) stream.ReceiveNext());
            Anim.SetBool("isSpawning", (bool) stream.ReceiveNext());
            Anim.SetBool("isWalking", (bool) stream.ReceiveNext());
        }
    }

    #endregion

    #endregion

    /// <summary>
    /// Halts the boss in place and cancels any spawn animation.
    /// </summary>
    public override void Cheer()
    {
        EnemyState = EnemyStates.none;
        Rb.velocity = Vector2.zero;
        if (Anim.GetBool("isSpawning"))
        {
            Anim.SetBool("isSpawning", false);
        }
    }

    /// <summary>
    /// Restores the state saved when the hit was handled at the centre and stops the angry sound.
    /// </summary>
    public void SetToPreviousState()
    {
        EnemyState = previousState;
        previousState = EnemyStates.none;
        AudioManager.Instance.StopEvent("TrojanTurkey_Angry", 1, gameObject);
    }
    /// <summary>
    /// Empty so that the surrender calls made in LoseHealth and DeathPieces to every enemy leave
    /// the boss itself unaffected.
    /// </summary>
    public override void PreSurrender(){}
    public override void Surrender(){}
}
