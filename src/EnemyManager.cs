/*
 * Tracks how many enemies remain and the level's total, shows both in the UI, and ends the level
 * when none remain. AddEnemy raises both counts. EnemyDied lowers the remaining count: offline it
 * applies the change locally; online only the master client acts, broadcasting OnEnemyDied to
 * every client. Start copies the remaining count into the total and subscribes to the game-over
 * and level-complete events. Game over clears spawn points and makes every Enemy in the scene
 * cheer.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyManager : MonoBehaviour {
    public PhotonView PhotonView { get; set; }
    public List<EnemySpawnPoint> EnemySpawnPoints = new List<EnemySpawnPoint>();
    public GameObject basicMeleePrefab;
    public GameObject basicRangedPrefab;
    public GameObject specialPrefab;
    public GameObject miniBossPrefab;
    /// <summary>
    /// Remaining enemies; shown in enemiesLeftText and decremented or overwritten by OnEnemyDied.
    /// </summary>
    public int EnemiesCount { get; set; }
    public int TotalEnemiesCount { get; set; }
    /// <summary>
    /// Exchanged through OnPhotonSerializeView and reset to 0 when the game ends or the level is
    /// completed.
    /// </summary>
    public int enemiesAlive;
    public bool isTimerRunning = true;
    /// <summary>
    /// Read only in the tutorial scene named in OnEnemyDied, so it must be assigned there before
    /// the last enemy dies.
    /// </summary>
    public GameObject Tutorial { get; set; }

    private GameManager _gameManager; 
    private UIManager _uiManager;

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
        _gameManager = GameManager.Instance;
    }

    private void Start()
    {
        _uiManager = UIManager.Instance;
        _gameManager.gameOverEvent += OnGameOver;
        _gameManager.levelCompleteEvent += OnLevelComplete;
        
        // Both counts start equal, so 5 enemies counted before Start show as 5 left of 5 total.
        TotalEnemiesCount = EnemiesCount;

        _uiManager._enemyManager = this;
        _uiManager.enemiesLeftText.text = EnemiesCount.ToString();
        _uiManager.totalEnemiesText.text = TotalEnemiesCount.ToString();
    }

    [PunRPC]
    public void AddEnemy(int count)
    {
        // AddEnemy can run before Start has cached the UI manager, so it is fetched here when
        // still missing.
        if(_uiManager == null)
            _uiManager = UIManager.Instance;
        
        // With 3 of 3 shown, AddEnemy(2) gives 5 left of 5 total.
        TotalEnemiesCount += count;
        EnemiesCount += count;
        _uiManager.enemiesLeftText.text = EnemiesCount.ToString();
        _uiManager.totalEnemiesText.text = TotalEnemiesCount.ToString();
    }

    public void OnGameOver()
    {
        EnemySpawnPoints.Clear();
        enemiesAlive = 0;
        
        var enemies = FindObjectsOfType(typeof(Enemy)) as Enemy[];
        foreach(Enemy enemy in enemies)
        {
            enemy.Cheer();
        }

        // Only the game-over handler is removed here; the level-complete subscription stays in
        // place.
        GameManager.Instance.gameOverEvent -= OnGameOver;
    }

    public void OnLevelComplete()
    {
        EnemySpawnPoints.Clear();
        enemiesAlive = 0;
        LevelManager.Instance.isGameOver = true;
    }

    public void EnemyDied()
    {
        // Online, non-master calls are ignored, so each death is counted once per client through
        // the master's broadcast.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnEnemyDied();
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("OnEnemyDied", PhotonTargets.AllViaServer);
            }
        }
    }
    
    /// <summary>
    /// This overload carries an absolute count, so the receivers overwrite their value rather than
    /// subtract from it.
    /// </summary>
    public void EnemyDied(int enemyCount)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnEnemyDied(enemyCount);
        }
        else
        {
            if (PhotonNetwork.isMasterClient)
            {
                PhotonView.RPC("OnEnemyDied", PhotonTargets.AllViaServer, enemyCount);
            }

        }
    }

    [PunRPC]
    public void OnEnemyDied()
    {
        // With 1 left this gives 0 and ends the level; the <= test also catches counts that have
        // gone below zero.
        EnemiesCount -= 1;
        _uiManager.enemiesLeftText.text = EnemiesCount.ToString();

        if (EnemiesCount <= 0)
        {
            if (SceneHelper.GetCurrentScene() == "NB_00_ST_L0")
            {
                Tutorial.GetComponent<Tutorial>().LastTalk();
            }
            else
            {
                _gameManager.LevelComplete();
            }
        }
    }
    
    [PunRPC]
    public void OnEnemyDied(int enemyCount)
    {
        // Setting the value rather than subtracting gives the same result however many times the
        // same count arrives.
        EnemiesCount = enemyCount;
        _uiManager.enemiesLeftText.text = EnemiesCount.ToString();

        if (EnemiesCount <= 0)
        {
            if (SceneHelper.GetCurrentScene() == "NB_00_ST_L0")
            {
                Tutorial.GetComponent<Tutorial>().LastTalk();
            }
            else
            {
                _gameManager.LevelComplete();
            }
        }
    }

    #region sync

    /// <summary>
    /// The writing side sends its enemiesAlive; every reading side overwrites its own copy with the
    /// value received.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if(stream.isWriting)
        {
            stream.SendNext(enemiesAlive);
        }
        else
        {
            enemiesAlive = (int)stream.ReceiveNext();
        }
    }
    #endregion
}
