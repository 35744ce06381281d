/*
 * Places a spawn point and fills its wave list from per-level CSV tables, then releases those
 * waves on a timer. Start reads the level name, a stage index and the player count, and uses them
 * to pick the tables. It then sets the spawn point's position and builds the waves from one row
 * per wave. It also registers the total enemy count with EnemyManager and flags which enemy kinds
 * the stage holds for the UI. Update releases one wave each time `_timer` passes that wave's
 * `timeToSpawn`. It does this locally when offline, and only on the master client when online.
 * InstantiateEnemies spawns a batch one enemy at a time with random gaps. Online, an RPC lets
 * every client place and start each enemy, and OnPhotonSerializeView streams `_timer` and
 * `waveIndex`.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemySpawnPoint : MonoBehaviour
{
    /// <summary>
    /// Enemy counts for one wave. The 0–20 Range only limits Inspector editing; counts read from
    /// CSV are not clamped.
    /// </summary>
    [System.Serializable]
    public class Wave
    {
        [Range(0, 20)]
        public int basicRanged;
        [Range(0, 20)]
        public int basicMelee;
        [Range(0, 20)]
        public int miniBoss;
        [Range(0, 20)]
        public int special;
        /// <summary>
        /// Seconds counted from the previous wave's release, because `_timer` is reset to zero
        /// after each wave.
        /// </summary>
        public float timeToSpawn;
    }

    #region VARIABLES

    /// <summary>
    /// Used as set in the Inspector in test scenes or when no CSV row applies; otherwise Start
    /// replaces it.
    /// </summary>
    public List<Wave> waves = new List<Wave>();
    public Transform gate;

    public Transform tr { get; set; }

    public bool isRightSide;

    /// <summary>
    /// Enemy templates taken from EnemyManager's prefabs in Start; their `gameObject` or `enemyId`
    /// drives spawning.
    /// </summary>
    private Enemy basicRangedEnemy;
    private Enemy basicMeleeEnemy;
    private Enemy miniBossEnemy;
    private Enemy specialEnemy;

    private EnemyManager _enemyManager;

    public EnemyPreviewManager enemyPreviewManager;

    /// <summary>
    /// Unpaused seconds accumulated toward the current wave's `timeToSpawn`.
    /// </summary>
    private float _timer = 0;

    /// <summary>
    /// Index of the next wave to release; once it reaches `waves.Count`, Update does nothing more.
    /// </summary>
    public int waveIndex;

    /// <summary>
    /// Sum of every enemy in every wave, added up once in Start and reported to EnemyManager.
    /// </summary>
    public int enemiesCount = 0;

    /// <summary>
    /// When true, Update returns before the timer advances, in both offline and online modes.
    /// </summary>
    public bool isTimerPaused;

    /// <summary>
    /// Lower and upper vertical offsets from the spawn point for random enemy placement, drawn by
    /// the selection gizmo.
    /// </summary>
    public float minEnemyHeight;

    public float maxEnemyHeight;

    private PhotonView photonView;
    public PhotonView PhotonView { get { return photonView; } set { photonView = value; } }

    #endregion

    #region CSV READER STUFF
    /// <summary>
    /// Runs before Start, so `_enemyManager` and the PhotonView are ready when Start and the RPC
    /// code use them.
    /// </summary>
    private void Awake()
    {
        tr = transform;

        PhotonView = GetComponent<PhotonView>();
        _enemyManager = FindObjectOfType<EnemyManager>();
    }
    void Start()
    {
        string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        bool isTest = false;

        // Scenes with "Test" in their name skip CSV loading and keep the Inspector waves.
        if (sceneName.Contains("Test"))
        {
            isTest = true;
        }

        if (!isTest)
        {

            // Splits the scene name on underscores. The fourth part, minus its first character, is
            // parsed as the stage index; "L1_a_b_S2" gives level "L1" and index 2. This local
            // `waveIndex` is separate from the field.
            string levelName = sceneName.Split('_')[0];
            int waveIndex = int.Parse(sceneName.Split('_')[3].Remove(0, 1));
            // The part of the object name before the first underscore becomes the CSV column
            // prefix; "North_1" reads columns such as "North_X".
            string spawnPointName = gameObject.name.Split('_')[0];

            // Any Photon state other than Disconnected counts the room's player list; offline it
            // counts the selected characters. The count picks the "Np" folder and file suffix.
            int numberOfPlayers = (PhotonNetwork.connectionState != ConnectionState.Disconnected) ? PhotonNetwork.playerList.Count() : GameManager.Instance.selectedCharacters.Count;

            // With zero players, no tables are read and the Inspector waves stay.
            if (numberOfPlayers > 0)
            {
                //Position
                List<Dictionary<string, object>> csvSpawnpointData = CSVReader.Read(@"CSVs/" + levelName + "/Waves/" + numberOfPlayers + "p/" + levelName + "_Spawnpoint_" + numberOfPlayers);

                // The stage index selects the row; if the table is shorter, position and waves are
                // left unchanged.
                if (waveIndex < csvSpawnpointData.Count)
                {
                    float positionParamX = float.Parse(csvSpawnpointData[waveIndex][spawnPointName + "_X"].ToString());
                    float positionParamY = float.Parse(csvSpawnpointData[waveIndex][spawnPointName + "_Y"].ToString());

                    // How many rows of the waves table belong to this spawn point.
                    int wavesPerLevel = int.Parse(csvSpawnpointData[waveIndex][spawnPointName + "_W"].ToString());

                    // Sets the position relative to the parent, with z forced to 0.
                    transform.localPosition = new Vector3(positionParamX, positionParamY, 0);

                    //Waves
                    List<Dictionary<string, object>> csvWavesData = CSVReader.Read(@"CSVs/" + levelName + "/Waves/" + numberOfPlayers + "p/" + levelName + "_" + waveIndex + "_Waves_" + numberOfPlayers);

                    // Discards the Inspector waves entirely before filling from the table.
                    waves = new List<Wave>();

                    // Row i of the waves table becomes wave i, so the table needs at least
                    // `wavesPerLevel` rows.
                    for (int i = 0; i < wavesPerLevel; i++)
                    {
                        Wave wave = new Wave();
                        wave.basicMelee = int.Parse(csvWavesData[i][spawnPointName + "_melee"].ToString());
                        wave.basicRanged = int.Parse(csvWavesData[i][spawnPointName + "_ranged"].ToString());
                        wave.special = int.Parse(csvWavesData[i][spawnPointName + "_special"].ToString());
                        wave.miniBoss = int.Parse(csvWavesData[i][spawnPointName + "_mini_boss"].ToString());
                        // Parsed as an integer, so the cell must hold a whole number of seconds.
                        wave.timeToSpawn = int.Parse(csvWavesData[i][spawnPointName + "_time"].ToString());
                        waves.Add(wave);
                    }
                }
            }
        }
        // Runs in every case and totals whichever wave list is in place.
        for (int i = 0; i < waves.Count; i++)
        {
            enemiesCount += waves[i].basicMelee;
            enemiesCount += waves[i].basicRanged;
            enemiesCount += waves[i].special;
            enemiesCount += waves[i].miniBoss;
        }
        // Registers this spawn point and its enemy total so EnemyManager knows how many enemies
        // the level holds.
        _enemyManager.EnemySpawnPoints.Add(this);
        _enemyManager.AddEnemy(enemiesCount);

        // Each EnemyManager prefab must carry an Enemy component.
        basicRangedEnemy = _enemyManager.basicRangedPrefab.GetComponent<Enemy>();
        basicMeleeEnemy = _enemyManager.basicMeleePrefab.GetComponent<Enemy>();
        miniBossEnemy = _enemyManager.miniBossPrefab.GetComponent<Enemy>();
        specialEnemy = _enemyManager.specialPrefab.GetComponent<Enemy>();

        NumberOfEnemies();
    }
    #endregion

    void Update()
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            if (isTimerPaused)
                return;

            //End of the wave
            if (waveIndex >= waves.Count)
                return;

            if (LevelManager.Instance.isGameOver)
                return;

            _timer += Time.deltaTime;

            // With `timeToSpawn` 5, the wave fires after 5 unpaused seconds. The timer reset means
            // any time beyond 5 is dropped, so at most one wave fires per frame.
            if (_timer >= waves[waveIndex].timeToSpawn)
            {
                //Melee enemy
                if (waves[waveIndex].basicMelee > 0)
                {
                    // Hands the count to the preview manager with this spawn point. `enemiesAlive`
                    // rises by the full count when the wave is released.
                    enemyPreviewManager.CreateEnemyPreview(enemyPreviewManager, basicMeleeEnemy, waves[waveIndex].basicMelee, waveIndex, this);
                    _enemyManager.enemiesAlive += waves[waveIndex].basicMelee;
                }

                //Ranged enemy
                if (waves[waveIndex].basicRanged > 0)
                {
                    enemyPreviewManager.CreateEnemyPreview(enemyPreviewManager, basicRangedEnemy, waves[waveIndex].basicRanged, waveIndex, this);
                    _enemyManager.enemiesAlive += waves[waveIndex].basicRanged;
                }

                //Special enemy
                if (waves[waveIndex].special > 0)
                {
                    enemyPreviewManager.CreateEnemyPreview(enemyPreviewManager, specialEnemy, waves[waveIndex].special, waveIndex, this);
                    _enemyManager.enemiesAlive += waves[waveIndex].special;
                }

                //MiniBoss
                if (waves[waveIndex].miniBoss > 0)
                {
                    enemyPreviewManager.CreateEnemyPreview(enemyPreviewManager, miniBossEnemy, waves[waveIndex].miniBoss, waveIndex, this);
                    _enemyManager.enemiesAlive += waves[waveIndex].miniBoss;
                }

                waveIndex++;
                _timer = 0;
            }
        }
        else if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            if (isTimerPaused)
                return;

            //End of the wave
            if (waveIndex >= waves.Count)
                return;

            // Only the master client advances the timer and releases waves; other clients get
            // `_timer` and `waveIndex` through OnPhotonSerializeView.
            if (!PhotonNetwork.isMasterClient)
                return;

            if (LevelManager.Instance.isGameOver)
                return;

            _timer += Time.deltaTime;


            if (_timer >= waves[waveIndex].timeToSpawn)
            {
                //Melee enemy
                if (waves[waveIndex].basicMelee > 0)
                {
                    // Looks up the EnemySpawnPoint on this object to pass as the spawn point.
                    enemyPreviewManager.CreateEnemyPreviewOnline(basicMeleeEnemy, waves[waveIndex].basicMelee, waveIndex, GetComponent<EnemySpawnPoint>());
                    _enemyManager.enemiesAlive += waves[waveIndex].basicMelee;
                }

                //Ranged enemy
                if (waves[waveIndex].basicRanged > 0)
                {
                    enemyPreviewManager.CreateEnemyPreviewOnline(basicRangedEnemy, waves[waveIndex].basicRanged, waveIndex, GetComponent<EnemySpawnPoint>());
                    _enemyManager.enemiesAlive += waves[waveIndex].basicRanged;
                }

                //Special enemy
                if (waves[waveIndex].special > 0)
                {
                    enemyPreviewManager.CreateEnemyPreviewOnline(specialEnemy, waves[waveIndex].special, waveIndex, GetComponent<EnemySpawnPoint>());
                    _enemyManager.enemiesAlive += waves[waveIndex].special;
                }

                //MiniBoss
                if (waves[waveIndex].miniBoss > 0)
                {
                    enemyPreviewManager.CreateEnemyPreviewOnline(miniBossEnemy, waves[waveIndex].miniBoss, waveIndex, GetComponent<EnemySpawnPoint>());
                    _enemyManager.enemiesAlive += waves[waveIndex].miniBoss;
                }

                waveIndex++;
                _timer = 0;
            }
        }
    }

    /// <summary>
    /// Starts a batch spawn: offline it runs locally, and online it runs only on the master client.
    /// </summary>
    public void InstantiateEnemies(int quantity, Enemy enemy)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            StartCoroutine(InstantiateEnemiesCoroutine(quantity, enemy));
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                StartCoroutine(InstantiateEnemiesOnline(quantity, enemy));
            }
        }
    }

    /// <summary>
    /// Spawns one enemy per iteration. A game over stops the loop, so the rest of the batch is
    /// never created.
    /// </summary>
    public IEnumerator InstantiateEnemiesCoroutine(int quantity, Enemy enemy)
    {
        for (int i = 0; i < quantity; i++)
        {
            if (LevelManager.Instance.isGameOver)
                yield break;

            GameObject enemyGO = Instantiate(enemy.gameObject);

            // Picks a random height inside the gizmo range; Bannerman enemies always use a fixed
            // 0.3 offset instead.
            float randomY = Random.Range(minEnemyHeight, maxEnemyHeight);
            Vector3 enemyPosition = new Vector3(transform.position.x, transform.position.y + randomY, transform.position.z);

            if (enemy.enemyId == EnemyID.Bannerman)
            {
                enemyPosition = new Vector3(transform.position.x, transform.position.y + 0.3f, transform.position.z);
            }
            
            // The new object has no parent, so its local position equals this world position.
            enemyGO.transform.localPosition = enemyPosition;
            enemyGO.GetComponent<Enemy>().ForceStart(isRightSide, gate);

            // Waits 0.6 to 2 seconds before the next enemy, spreading a batch out over time.
            float randomTime = Random.Range(0.6f, 2f);
            yield return new WaitForSeconds(randomTime);
        }

        yield break;
    }

    /// <summary>
    /// The master creates each enemy as a room scene object at the spawn point, then broadcasts its
    /// view ID so every client, the master included, positions and starts it.
    /// </summary>
    public IEnumerator InstantiateEnemiesOnline(int quantity, Enemy enemy)
    {
        for (int i = 0; i < quantity; i++)
        {
            if (LevelManager.Instance.isGameOver)
                yield break;

            string prefabName = PUN_PrefabFinder.FindEnemy(enemy.enemyId);
            GameObject enemyGo = PhotonNetwork.InstantiateSceneObject(prefabName, transform.position, Quaternion.identity, 0, null);
            int enemyId = enemyGo.GetComponent<PhotonView>().viewID;

            photonView.RPC("OnEnemySpawned", PhotonTargets.All, enemyId);

            float randomTime = Random.Range(0.6f, 2f);
            yield return new WaitForSeconds(randomTime);
        }

        yield break;
    }

    /// <summary>
    /// Runs on every client. The height offset is drawn locally on each receiving client, then
    /// ForceStart sends the enemy toward `gate` from this side.
    /// </summary>
    [PunRPC]
    public void OnEnemySpawned(int enemyId)
    {
        Enemy enemy = PUN_PhotonObjectFinder.FindViewWithComponent<Enemy>(enemyId);
        float randomY = Random.Range(minEnemyHeight, maxEnemyHeight);
        Vector3 enemyPosition = new Vector3(transform.position.x, transform.position.y + randomY, transform.position.z);

        if (enemy.enemyId == EnemyID.Bannerman)
        {
            enemyPosition = new Vector3(transform.position.x, transform.position.y + 0.3f, transform.position.z);
        }

        enemy.transform.localPosition = enemyPosition;
        enemy.ForceStart(isRightSide, gate);
    }

    /// <summary>
    /// In the editor, draws the vertical span between the min and max spawn heights when the object
    /// is selected.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        Vector3 maxPoint = new Vector3(transform.position.x, transform.position.y + maxEnemyHeight, transform.position.z);
        Vector3 minPoint = new Vector3(transform.position.x, transform.position.y + minEnemyHeight, transform.position.z);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(minPoint, maxPoint);
    }

    /// <summary>
    /// Only ever sets the UI flags to true, so several spawn points combine: any one with a kind of
    /// enemy marks that kind for the stage.
    /// </summary>
    public void NumberOfEnemies()
    {
        int numberOfRangedEnemies = 0;
        int numberOfMeleeEnemies = 0;
        int numberOfSpecialEnemies = 0;
        int numberOfMinibosses = 0;

        for (int i = 0; i < waves.Count; i++)
        {
            numberOfRangedEnemies += waves[i].basicRanged;
            numberOfMeleeEnemies += waves[i].basicMelee;
            numberOfSpecialEnemies += waves[i].special;
            numberOfMinibosses += waves[i].miniBoss;
        }

        if (numberOfRangedEnemies > 0)
        {
            UIManager.Instance.isRangedStage = true;
        }

        if (numberOfMeleeEnemies > 0)
        {
            UIManager.Instance.isMeleeStage = true;
        }

        if (numberOfSpecialEnemies > 0)
        {
            UIManager.Instance.isSpecialStage = true;
        }

        if (numberOfMinibosses > 0)
        {
            UIManager.Instance.isMinibossStage = true;
        }
    }

    /// <summary>
    /// The writer sends the timer, then the wave index, and the reader takes them back in the same
    /// order; changing one side's order breaks the other.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(_timer);
            stream.SendNext(waveIndex);
        }
        else
        {
            _timer = (float)stream.ReceiveNext();
            waveIndex = (int)stream.ReceiveNext();
        }
    }
}
