/*
 * Spawns the zombie bear's minion waves, either when the bear is hit or after a feral roar. Start
 * picks the hit and roar tables for the player count. Each spawn then picks a difficulty from the
 * bear's remaining lives, draws one BossWave from the matching table and turns it into four
 * counts: skeletons, zombies, werewolves and mad scientists, in that order. Hit spawns pop out of
 * the bear's position with a jump, spin and grow tween, while roar spawns appear at the opposite
 * spawn point. Offline everything runs locally; online only the master client instantiates through
 * Photon and sends the setup and enemy-count RPCs to all clients.
 */
using DG.Tweening;
using UnityEngine;

public class ZombieBearSpawn : MonoBehaviour
{
    [Header("Spawn points")]
    public EnemySpawnPoint leftSpawnPoint;
    public EnemySpawnPoint rightSpawnPoint;
    /// <summary>
    /// Seconds between the roar sound starting and the roar enemies appearing; FeralSpawnRoar waits
    /// this long before spawning.
    /// </summary>
    public float roarTime;
    [Header("Enemy prefabs")]
    public GameObject skeletonPrefab;
    public GameObject zombiePrefab;
    public GameObject madScientistPrefab;
    public GameObject werewolfPrefab;
    
    [Header("Spawn when hit waves: 1 PLAYERS")]
    public BossWave[] easyWaves1players;
    public BossWave[] normalWaves1players;
    public BossWave[] hardWaves1players;
    
    [Header("Spawn when hit waves: 2 PLAYERS")]
    public BossWave[] easyWaves2players;
    public BossWave[] normalWaves2players;
    public BossWave[] hardWaves2players;
    
    [Header("Spawn when hit waves: 3 PLAYERS")]    
    public BossWave[] easyWaves3players;
    public BossWave[] normalWaves3players;
    public BossWave[] hardWaves3players;
    
    [Header("Spawn when hit waves: 4 PLAYERS")]
    public BossWave[] easyWaves4players;
    public BossWave[] normalWaves4players;
    public BossWave[] hardWaves4players;
    
    [Header("ROAR: Waves 1 PLAYERS")]
    public BossWave[] easyRoars1players;
    public BossWave[] normalRoars1players;
    public BossWave[] hardRoars1players;
    
    [Header("ROAR: Waves 2 PLAYERS")]
    public BossWave[] easyRoars2players;
    public BossWave[] normalRoars2players;
    public BossWave[] hardRoars2players;
    
    [Header("ROAR: Waves 3 PLAYERS")]
    public BossWave[] easyRoars3players;
    public BossWave[] normalRoars3players;
    public BossWave[] hardRoars3players;

    [Header("ROAR: Waves 4 PLAYERS")]
    public BossWave[] easyRoars4players;
    public BossWave[] normalRoars4players;
    public BossWave[] hardRoars4players;
    
    /// <summary>
    /// Active tables for the current player count, filled in Start; GetWave and GetRoarWave read
    /// only these, so values set here before Start runs are replaced.
    /// </summary>
    public BossWave[] EasyWaves { get; set; }
    public BossWave[] NormalWaves { get; set; }
    public BossWave[] HardWaves { get; set; }
    public BossWave[] EasyRoars { get; set; }
    public BossWave[] NormalRoars { get; set; }
    public BossWave[] HardRoars { get; set; }
    /// <summary>
    /// Start sets left as current and right as opposite; ChangeSpawnPoints swaps them, and
    /// SpawnRoar places its enemies at OppositeSpawnPoint.
    /// </summary>
    public EnemySpawnPoint CurrentSpawnPoint { get; set; }
    public EnemySpawnPoint OppositeSpawnPoint { get; set; }
    /// <summary>
    /// Flags synced through SerializeState; HasStartedRoaring also guards FeralRoaring so a roar
    /// starts only one coroutine.
    /// </summary>
    public bool HasSpawnedEnemiesOnThisLane { get; set; }
    public bool HasStartedCalling { get; set; }
    public bool HasStartedRoaring { get; set; }
    
    /// <summary>
    /// Enemy components read off the prefabs in Awake; offline they are the templates passed to
    /// Instantiate, and online their enemyId selects the Photon prefab.
    /// </summary>
    private Enemy _skeleton, _zombie, _werewolf, _madScientist;
    private ZombieBear _bear;
    private ZombieBearStateManager _state;
    private EnemyManager _enemyManager;

    private void Awake()
    {
        _bear = GetComponent<ZombieBear>();
        _skeleton = skeletonPrefab.GetComponent<Enemy>();
        _zombie = zombiePrefab.GetComponent<Enemy>();
        _werewolf = werewolfPrefab.GetComponent<Enemy>();
        _madScientist = madScientistPrefab.GetComponent<Enemy>();
    }

    /// <summary>
    /// Reads the state manager and enemy manager here, after Awake, and resets the lane and roar
    /// flags so the fight begins with left as the current lane.
    /// </summary>
    void Start()
    {
        SetWavesAndRoarsForPlayers();
        _state = _bear.StateManager;
        _enemyManager = LevelManager.Instance.EnemyManagerInstance;
        CurrentSpawnPoint = leftSpawnPoint;
        OppositeSpawnPoint = rightSpawnPoint;
        HasStartedCalling = false;
        HasStartedRoaring = false;
        HasSpawnedEnemiesOnThisLane = false;
    }

    /// <summary>
    /// Player count comes from the selected characters offline and from the Photon room's player
    /// list online. Zero is treated as one player, and any count above four falls back to the
    /// two-player tables, so five players in the room get easyWaves2players and the other
    /// two-player sets.
    /// </summary>
    public void SetWavesAndRoarsForPlayers()
    {
        var numberOfPlayers =
            PhotonNetwork.connectionState == ConnectionState.Disconnected
                ? GameManager.Instance.selectedCharacters.Count
                : PhotonNetwork.playerList.Length;
        switch (numberOfPlayers)
        {
            case 0:
            case 1:
                SetWaves(easyWaves1players, normalWaves1players, hardWaves1players);
                SetRoars(easyRoars1players, normalRoars1players, hardRoars1players);
                break;
            case 2:
                SetWaves(easyWaves2players, normalWaves2players, hardWaves2players);
                SetRoars(easyRoars2players, normalRoars2players, hardRoars2players);
                break;
            case 3:
                SetWaves(easyWaves3players, normalWaves3players, hardWaves3players);
                SetRoars(easyRoars3players, normalRoars3players, hardRoars3players);
                break;
            case 4:
                SetWaves(easyWaves4players, normalWaves4players, hardWaves4players);
                SetRoars(easyRoars4players, normalRoars4players, hardRoars4players);
                break;
            default:
                SetWaves(easyWaves2players, normalWaves2players, hardWaves2players);
                SetRoars(easyRoars2players, normalRoars2players, hardRoars2players);
                break;
        }
    }

    public void SetWaves(BossWave[] easyWaves, BossWave[] normalWaves, BossWave[] hardWaves)
    {
        EasyWaves = easyWaves;
        NormalWaves = normalWaves;
        HardWaves = hardWaves;
    }
    
    public void SetRoars(BossWave[] easyRoars, BossWave[] normalRoars, BossWave[] hardRoars)
    {
        EasyRoars = easyRoars;
        NormalRoars = normalRoars;
        HardRoars = hardRoars;
    }
    
    /// <summary>
    /// Swaps the two lanes; with left current and right opposite, one call makes right current and
    /// left opposite, and a second call restores the start.
    /// </summary>
    public void ChangeSpawnPoints()
    {
        var temp = CurrentSpawnPoint;
        var temp2 = OppositeSpawnPoint;
        CurrentSpawnPoint = temp2;
        OppositeSpawnPoint = temp;
    }

    /// <summary>
    /// Called every frame by the state manager while the feral state is Roaring; the two guards
    /// mean only the first call of a roar starts FeralSpawnRoar, and later calls return until the
    /// coroutine clears HasStartedRoaring.
    /// </summary>
    public void FeralRoaring()
    {
        if (_state.CurrentFeralState != FeralStates.Roaring) return;
        if (HasStartedRoaring) return;
        
        StartCoroutine(FeralSpawnRoar());
    }

    /// <summary>
    /// Plays the roar sound, waits roarTime seconds, spawns the roar wave, then moves the bear on:
    /// it stops the howl animation, marks this lane as spawned and switches to Running, or to
    /// ChasingChicken if ChangeTargetChicken finds a chicken.
    /// </summary>
    private System.Collections.IEnumerator FeralSpawnRoar()
    {
        AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Roar", this.gameObject);
        // Set before the wait so the per-frame FeralRoaring calls during the roar see it and start
        // no second coroutine.
        HasStartedRoaring = true;
        yield return new WaitForSeconds(roarTime);
        SpawnRoar();
        _bear.Anim.SetBool("isHowling", false);
        HasStartedRoaring = false;
        HasSpawnedEnemiesOnThisLane = true;
        
        // Running is set first so the bear has a state even when no chicken is found; a found
        // chicken then overrides it.
        _state.ChangeFeralState(FeralStates.Running);
        _bear.Chicken.ChangeTargetChicken();
        if (_bear.Chicken.CurrentChicken != null)
        {
            _state.ChangeFeralState(FeralStates.ChasingChicken);
            _bear.Anim.SetBool("isWalking", false);
        }
    }

    /// <summary>
    /// Hit spawns happen only while the bear still has lives. Online only the master client spawns,
    /// since SpawnEnemiesOnline creates networked objects and tells every client to animate them.
    /// </summary>
    public void BearHitSpawnZombies()
    {
        if (_bear.Life.CurrentNumberOfLives == 0) return;
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            SpawnEnemies();
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                SpawnEnemiesOnline();
            }
        }
    }

    /// <summary>
    /// Draws a roar wave for the current difficulty and instantiates each non-zero count at
    /// OppositeSpawnPoint, recording each count in LevelStatistics. Offline the enemy manager is
    /// updated directly; online only the master sends AddEnemies to all clients, so other clients
    /// get the count through that RPC.
    /// </summary>
    public void SpawnRoar()
    {
        var wave = GetRoarWave(GetCurrentDifficulty());
        if (wave[0] > 0)
        {
            OppositeSpawnPoint.InstantiateEnemies(wave[0], _skeleton);
            AddEnemyToRoar(wave[0]);
        }

        if (wave[1] > 0)
        {
            OppositeSpawnPoint.InstantiateEnemies(wave[1], _zombie);
            AddEnemyToRoar(wave[1]);
        }
        
        if (wave[2] > 0)
        {
            OppositeSpawnPoint.InstantiateEnemies(wave[2], _werewolf);
            AddEnemyToRoar(wave[2]);
        }
        
        if (wave[3] > 0)
        {
            OppositeSpawnPoint.InstantiateEnemies(wave[3], _madScientist);
            AddEnemyToRoar(wave[3]);
        }

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            AddEnemies(wave);
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                _bear.PhotonView.RPC(nameof(AddEnemies), PhotonTargets.All, wave);
            }
        }
    }
    
    [PunRPC]
    public void AddEnemies(int[] wave)
    {
        _enemyManager.AddEnemy(wave[0]);
        _enemyManager.AddEnemy(wave[1]);
        _enemyManager.AddEnemy(wave[2]);
        _enemyManager.AddEnemy(wave[3]);
    }

    /// <summary>
    /// Reports roar spawns to the scene's LevelStatistics, which is searched for on every call;
    /// AddEnemyToHit below does the same for hit spawns.
    /// </summary>
    public void AddEnemyToRoar(int quantity)
    {
        FindObjectOfType<LevelStatistics>().EnemisSpawnedByRoar(quantity);
    }

    public void AddEnemyToHit(int quantity)
    {
        FindObjectOfType<LevelStatistics>().EnemiesSpawnedByHit(quantity);
    }

    /// <summary>
    /// Offline hit spawn. Each enemy is created at the bear's x and a fixed y of -6, then
    /// OnEnemySpawned tweens it to a random nearby point and keeps it disabled for a moment. The
    /// facing flag is true when the bear's current gate is its right gate and is shared by the
    /// whole wave. Statistics count each enemy as it is made, and the enemy manager gets the whole
    /// wave at the end.
    /// </summary>
    public void SpawnEnemies()
    {
        var currentGate = _bear.Movement.CurrentGate == _bear.Movement.rightGate;

        var wave = GetWave(GetCurrentDifficulty());
        if (wave[0] > 0)
        {
            for (var i = 0; i < wave[0]; i++)
            {
                // Landing offset of up to 1 unit either side in x and 0.2 in y: from a spawn of
                // (3, -6) the enemy lands somewhere in x 2 to 4, y -6.2 to -5.8.
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);

                var spawn = new Vector2(transform.position.x, -6);
                var enemy = Instantiate(_skeleton, spawn, Quaternion.identity);
                OnEnemySpawned(enemy, _bear.Movement.CurrentGate, currentGate, spawn, x, y);
                
                AddEnemyToHit(1);
            }
        }
        
        if (wave[1] > 0)
        {
            for (var i = 0; i < wave[1]; i++)
            {
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);

                var spawn = new Vector2(transform.position.x, -6);
                var enemy = Instantiate(_zombie, spawn, Quaternion.identity);
                OnEnemySpawned(enemy, _bear.Movement.CurrentGate, currentGate, spawn, x, y);
                
                AddEnemyToHit(1);
            }
        }
        
        if (wave[2] > 0)
        {
            for (var i = 0; i < wave[2]; i++)
            {
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);

                var spawn = new Vector2(transform.position.x, -6);
                var enemy = Instantiate(_werewolf, spawn, Quaternion.identity);
                OnEnemySpawned(enemy, _bear.Movement.CurrentGate, currentGate, spawn, x, y);
                
                AddEnemyToHit(1);
            }
        }
        
        if (wave[3] > 0)
        {
            for (var i = 0; i < wave[3]; i++)
            {
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);

                var spawn = new Vector2(transform.position.x, -6);
                var enemy = Instantiate(_madScientist, spawn, Quaternion.identity);
                OnEnemySpawned(enemy, _bear.Movement.CurrentGate, currentGate, spawn, x, y);
                
                AddEnemyToHit(1);
            }
        }

        AddEnemies(wave);
    }

    /// <summary>
    /// Keeps a new enemy's Enemy behaviour off for 1.2 seconds, longer than the 0.7 second jump,
    /// then turns it on.
    /// </summary>
    private System.Collections.IEnumerator EnableSpawnedEnemy(Enemy enemy)
    {
        yield return new WaitForSeconds(1.2f);
        enemy.enabled = true;
    }

    /// <summary>
    /// Master-only networked hit spawn. Statistics get the wave total once up front, so a wave of
    /// 2, 3, 0, 1 records 6. Each enemy is created with PhotonNetwork.Instantiate from the prefab
    /// looked up by its enemyId, and its setup is broadcast as an RPC carrying Photon view IDs that
    /// each client resolves back to the enemy and gate.
    /// </summary>
    public void SpawnEnemiesOnline()
    {
        var currentGate = _bear.Movement.CurrentGate == _bear.Movement.rightGate;
        var wave = GetWave(GetCurrentDifficulty());
        AddEnemyToHit(wave[0] + wave[1] + wave[2] + wave[3]);

        if (wave[0] > 0)
        {
            for (var i = 0; i < wave[0]; i++)
            {
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);
                var spawn = new Vector2(transform.position.x, -6);
                var prefab = PUN_PrefabFinder.FindEnemy(_skeleton.enemyId);
                var prefabInstance = PhotonNetwork.Instantiate(prefab, spawn, Quaternion.identity, 0);
                var enemy = prefabInstance.GetComponent<Enemy>();
                // The random x and y are drawn once here on the master and sent in the RPC, so
                // every client lands this enemy at the same point.
                _bear.PhotonView.RPC(nameof(OnEnemySpawned), PhotonTargets.All, enemy.PhotonView.viewID, _bear.Movement.CurrentGate.PhotonView.viewID, currentGate, spawn, x, y);
            }   
        }
        
        if (wave[1] > 0)
        {
            for (var i = 0; i < wave[1]; i++)
            {
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);
                var spawn = new Vector2(transform.position.x, -6);
                var prefab = PUN_PrefabFinder.FindEnemy(_zombie.enemyId);
                var prefabInstance = PhotonNetwork.Instantiate(prefab, spawn, Quaternion.identity, 0);
                var enemy = prefabInstance.GetComponent<Enemy>();
                _bear.PhotonView.RPC(nameof(OnEnemySpawned), PhotonTargets.All, enemy.PhotonView.viewID, _bear.Movement.CurrentGate.PhotonView.viewID, currentGate, spawn, x, y);
            }   
        }
        
        if (wave[2] > 0)
        {
            for (var i = 0; i < wave[2]; i++)
            {
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);
                var spawn = new Vector2(transform.position.x, -6);
                var prefab = PUN_PrefabFinder.FindEnemy(_werewolf.enemyId);
                var prefabInstance = PhotonNetwork.Instantiate(prefab, spawn, Quaternion.identity, 0);
                var enemy = prefabInstance.GetComponent<Enemy>();
                _bear.PhotonView.RPC(nameof(OnEnemySpawned), PhotonTargets.All, enemy.PhotonView.viewID, _bear.Movement.CurrentGate.PhotonView.viewID, currentGate, spawn, x, y);
            }   
        }
        
        if (wave[3] > 0)
        {
            for (var i = 0; i < wave[3]; i++)
            {
                var x = Random.Range(-1f, 1f);
                var y = Random.Range(-0.2f, 0.2f);
                var spawn = new Vector2(transform.position.x, -6);
                var prefab = PUN_PrefabFinder.FindEnemy(_madScientist.enemyId);
                var prefabInstance = PhotonNetwork.Instantiate(prefab, spawn, Quaternion.identity, 0);
                var enemy = prefabInstance.GetComponent<Enemy>();
                _bear.PhotonView.RPC(nameof(OnEnemySpawned), PhotonTargets.All, enemy.PhotonView.viewID, _bear.Movement.CurrentGate.PhotonView.viewID, currentGate, spawn, x, y);
            }   
        }
        
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            AddEnemies(wave);
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                _bear.PhotonView.RPC(nameof(AddEnemies), PhotonTargets.All, wave);
            }
        }
    }

    /// <summary>
    /// Local setup used by SpawnEnemies: ForceStart gives the enemy its facing and gate target,
    /// then it starts at zero scale, jumps to the offset point with height 2 over 0.7 seconds,
    /// spins 720 degrees (two turns) in 0.5 seconds and grows to full size in 0.3 seconds, and
    /// stays disabled until EnableSpawnedEnemy turns it back on.
    /// </summary>
    public void OnEnemySpawned(Enemy enemy, Gate gate, bool isFacingLeft, Vector2 spawnPos, float randomX, float randomY)
    {
        var trans = enemy.transform;
        enemy.ForceStart(isFacingLeft, gate.transform);
        trans.localScale = Vector3.zero;
        trans.DOJump(new Vector2(spawnPos.x + randomX, spawnPos.y + randomY), 2f, 1, 0.7f).SetEase(Ease.Linear);
        trans.DORotate(new Vector3(0f, 0f, 720f), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        trans.DOScale(Vector3.one, 0.3f);
        enemy.enabled = false;
        StartCoroutine(EnableSpawnedEnemy(enemy));
    }
    
    [PunRPC]
    public void OnEnemySpawned(int enemyViewId, int gateViewId, bool isFacingLeft, Vector2 spawnPos, float randomX, float randomY)
    {
        var enemy = PUN_PhotonObjectFinder.FindViewWithComponent<Enemy>(enemyViewId);
        var gate = PUN_PhotonObjectFinder.FindViewWithComponent<Gate>(gateViewId);

        var trans = enemy.transform;
        enemy.ForceStart(isFacingLeft, gate.transform);
        trans.localScale = Vector3.zero;
        trans.DOJump(new Vector2(spawnPos.x + randomX, spawnPos.y + randomY), 2f, 1, 0.7f).SetEase(Ease.Linear);
        trans.DORotate(new Vector3(0f, 0f, 720f), 0.5f, RotateMode.FastBeyond360).SetEase(Ease.Linear);
        trans.DOScale(Vector3.one, 0.3f);
        enemy.enabled = false;
        StartCoroutine(EnableSpawnedEnemy(enemy));
    }

    /// <summary>
    /// Difficulty 0, 1 and 2 pick the easy, normal and hard hit tables, and any other value the
    /// easy one. The chosen BossWave becomes four counts ordered ranged, melee, mini-boss,
    /// specialist, which the spawn methods map to skeleton, zombie, werewolf and mad scientist.
    /// </summary>
    public int[] GetWave(int difficulty)
    {
        BossWave wave;
        switch (difficulty)
        {
            case 0:
                wave = RandomGenerator.GetRandomWave(EasyWaves);
                break;
            case 1:
                wave = RandomGenerator.GetRandomWave(NormalWaves);
                break;
            case 2:
                wave = RandomGenerator.GetRandomWave(HardWaves);
                break;
            default:
                wave = RandomGenerator.GetRandomWave(EasyWaves);
                break;
        }
        return new[]{wave.rangedEnemies, wave.meleeEnemies, wave.miniBosses, wave.specialists};
    }
    
    /// <summary>
    /// Same selection as GetWave, over the roar tables.
    /// </summary>
    public int[] GetRoarWave(int difficulty)
    {
        BossWave wave;
        switch (difficulty)
        {
            case 0:
                wave = RandomGenerator.GetRandomWave(EasyRoars);
                break;
            case 1:
                wave = RandomGenerator.GetRandomWave(NormalRoars);
                break;
            case 2:
                wave = RandomGenerator.GetRandomWave(HardRoars);
                break;
            default:
                wave = RandomGenerator.GetRandomWave(EasyRoars);
                break;
        }
        return new[]{wave.rangedEnemies, wave.meleeEnemies, wave.miniBosses, wave.specialists};
    }

    /// <summary>
    /// Maps the bear's remaining lives to difficulty: 5 or 6 lives give 0, 3 or 4 give 1, 1 or 2
    /// give 2, and any other count, zero or above six included, gives 0. A bear down from 6 lives
    /// to 4 therefore spawns normal waves.
    /// </summary>
    private int GetCurrentDifficulty()
    {
        switch (_bear.Life.CurrentNumberOfLives)
        {
            case 5:
            case 6:
                return 0;
            case 3:
            case 4:
                return 1;
            case 1:
            case 2:
                return 2;
            default: return 0;
        }
    }

    /// <summary>
    /// Writes the three flags in a fixed order and reads them back; the read order must match the
    /// write order, or values land in the wrong flags.
    /// </summary>
    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(HasSpawnedEnemiesOnThisLane);
            stream.SendNext(HasStartedCalling);
            stream.SendNext(HasStartedRoaring);
        }
        else
        {
            HasSpawnedEnemiesOnThisLane = (bool) stream.ReceiveNext();
            HasStartedCalling = (bool) stream.ReceiveNext();
            HasStartedRoaring = (bool) stream.ReceiveNext();
        }
    }
    
}
