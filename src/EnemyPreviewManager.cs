/*
 * Keeps one column of wave-preview bars stacked upward in creation order. Awake places the column
 * from a per-map CSV row chosen by the scene name. Start picks the slide-in side and subscribes to
 * the game-over and level-complete events. Bars are created locally, or online as a scene object
 * followed by an RPC so that every client initialises and stacks it. Each bar removes itself and
 * triggers re-stacking when its timer ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class EnemyPreviewManager : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Holds the bars in stacking order; the bar at index i sits at y = 50 × i.
    /// </summary>
    public List<RectTransform> previews = new List<RectTransform>();

    private RectTransform rectTr;

    private GameObject enemyPreviewPrefab;

    private int distanceBetweenPreviews = 50;

    private bool rightPosition;

    public PhotonView PhotonView { get; set; }

    #endregion Variables

    #region Instancing

    void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
        rectTr = GetComponent<RectTransform>();
        // Scene names are split on underscores: the first part is the map, and the fourth part
        // with its first character dropped is the row. For example, "Map_a_b_L3" reads row 3 of
        // the "Map" CSV. Scenes whose name contains "Test" skip this placement.
        string sceneName = SceneManager.GetActiveScene().name;
        if (!sceneName.Contains("Test"))
        {
            string mapName = sceneName.Split('_')[0];
            int levelSceneNumber = int.Parse(sceneName.Split('_')[3].Remove(0, 1));
            // The part of this object's name before the first underscore picks the CSV columns;
            // for example, "Left_Preview" reads "Left_X" and "Left_Y".
            string goName = this.gameObject.name.Split('_')[0];
            var enemyPreviewPosition = CSVReader.Read("CSVs/" + mapName + "/" + mapName + "_PreviewPosition");
            if (levelSceneNumber < enemyPreviewPosition.Count)
            {
                float Xposition = float.Parse(enemyPreviewPosition[levelSceneNumber][goName + "_X"].ToString());
                float Yposition = float.Parse(enemyPreviewPosition[levelSceneNumber][goName + "_Y"].ToString());
                Vector2 previewPosition = new Vector3(Xposition, Yposition);
                rectTr.anchoredPosition = previewPosition;
            }
        }        
    }

    void Start()
    {
        // Check if there is space in left side or not, so we can position our preview there
        rightPosition = (rectTr.anchoredPosition.x > 0) ? true : false;
        enemyPreviewPrefab = UIManager.Instance.enemyPreviewPrefab;

        // Event
        GameManager.Instance.gameOverEvent +=RemoveAllEnemyPreviews;
        GameManager.Instance.levelCompleteEvent += RemoveAllEnemyPreviews;
    }

    /// <summary>
    /// Create an enemy preview.
    /// </summary>
    public void CreateEnemyPreview(EnemyPreviewManager previewManager, Enemy enemy, int enemyQuantity, int waveIndex, EnemySpawnPoint spawnPoint)
    {
        // This covers creation before Start has run, since the prefab field stays null until then.
        if (enemyPreviewPrefab == null)
            Start();
        GameObject cloneEnemyPreview = Instantiate(enemy.previewGO);
        EnemyPreview cloneEnemyPreviewScript = cloneEnemyPreview.GetComponent<EnemyPreview>();
        cloneEnemyPreviewScript.InitiatePreview(enemy, this, spawnPoint, enemyQuantity, waveIndex, rightPosition);        
        cloneEnemyPreview.transform.SetParent(this.transform);
        // For example, with two bars already listed, the new one goes to y = 100 and becomes index
        // 2.
        cloneEnemyPreview.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, (distanceBetweenPreviews * previews.Count));
        previews.Add(cloneEnemyPreview.GetComponent<RectTransform>());
        cloneEnemyPreview.GetComponent<RectTransform>().localScale = Vector3.one;
    }

    /// <summary>
    /// Creates an enemy preview prefab by spawning it 
    /// as a scene object, using PhotonNetwork.InstantiateSceneObject.
    /// </summary>
    public void CreateEnemyPreviewOnline(Enemy enemy, int enemyQuantity, int waveIndex, EnemySpawnPoint spawnPoint)
    {
        // Photon loads the prefab from Resources by this path, so it must sit under Prefabs/UI
        // with the preview prefab's name.
        string enemyName = enemy.previewGO.name;
        var uri = "Prefabs/UI/" + enemyName;
        // PUN allows scene-object instantiation only on the master client.
        GameObject clonedEnemyPreview = PhotonNetwork.InstantiateSceneObject(uri, new Vector3(0, 0, 0), Quaternion.identity, 0, null);
        clonedEnemyPreview.GetComponent<EnemyPreview>().Enemy = enemy;
        int previewViewId = clonedEnemyPreview.GetComponent<PhotonView>().viewID;
        int spawnPointViewId = spawnPoint.PhotonView.viewID;
        string enemyPrefabName = PUN_PrefabFinder.FindEnemy(enemy.enemyId);

        // The RPC carries names and view ids instead of objects, and every client, this one
        // included, resolves them back to objects.
        PhotonView.RPC("OnCreateEnemyPreview", PhotonTargets.All, new object[] { enemyPrefabName, (int)enemy.enemyId, previewViewId, enemyQuantity, waveIndex, spawnPointViewId });
    }

    [PunRPC]
    public void OnCreateEnemyPreview(string enemyName, int enemyId, int previewPhotonViewId, int enemyQuantity, int waveIndex, int spawnPointViewId)
    {
        // Both view ids must already resolve on the receiving client, and each client reloads the
        // enemy asset by name.
        var clonedEnemyPreview = PUN_PhotonObjectFinder.FindViewWithComponent<EnemyPreview>(previewPhotonViewId);
        var spawnPoint = PUN_PhotonObjectFinder.FindViewWithComponent<EnemySpawnPoint>(spawnPointViewId);
        var enemy = Resources.Load<Enemy>(enemyName);
        // Each client stacks the bar using its own rightPosition and its own previews count.
        clonedEnemyPreview.InitiatePreview(enemy, GetComponent<EnemyPreviewManager>(), spawnPoint, enemyQuantity, waveIndex, rightPosition);
        clonedEnemyPreview.EnemyPrefabName = enemyName;
        clonedEnemyPreview.transform.SetParent(this.transform);
        clonedEnemyPreview.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, (distanceBetweenPreviews * previews.Count));
        previews.Add(clonedEnemyPreview.GetComponent<RectTransform>());
        clonedEnemyPreview.GetComponent<RectTransform>().localScale = Vector3.one;
    }

    #endregion Instancing


    #region Methods

    /// <summary>
    /// Remove an enemy preview.
    /// </summary>
    /// <param name="preview"></param>
    public void RemoveEnemyPreview(RectTransform preview)
    {
        // Entries are matched by reference and dropped from the list without destroying their
        // objects.
        for (int i = 0; i < previews.Count; i++)
        {
            if (preview == previews[i])
            {
                previews.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Remove all enemy previews.
    /// </summary>
    public void RemoveAllEnemyPreviews()
    {
        // Bars that have already been destroyed compare equal to null in Unity and are skipped.
        for (int i = 0; i < previews.Count; i++)
        {
            if(previews[i] != null)
                Destroy(previews[i].gameObject);
        }
    }

    /// <summary>
    /// Rearrange all enemy previews position.
    /// </summary>
    public void RearrengePreviews()
    {
        for (int i = 0; i < previews.Count; i++)
        {
            // Each bar moves to its index slot, for example index 1 to y = 50, with a slight
            // OutBack overshoot.
            previews[i].DOAnchorPosY(distanceBetweenPreviews * i, 0.5f).SetEase(Ease.OutBack);
        }
    }

    #endregion Methods
}
