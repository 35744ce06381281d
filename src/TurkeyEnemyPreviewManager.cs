/*
 * Keeps a vertical stack of enemy preview icons, one per list entry, spaced 7 units apart by list
 * index. Offline, CreateEnemyPreview builds and configures a preview directly. Online,
 * CreateEnemyPreviewOnline creates a networked preview and sends an RPC, so OnPreviewSpawned does
 * the same setup on every client. Each preview calls RemoveEnemyPreview and then RearrengePreviews
 * when its timer ends, and the remaining icons slide down into their new slots.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class TurkeyEnemyPreviewManager : MonoBehaviour
{
    public GameObject enemyPreviewPrefab;
    public List<RectTransform> previews = new List<RectTransform>();
    public PhotonView PhotonView { get; set; }

    public TrojanTurkey turkey;

    public Sprite swordsmanIcon;
    public Sprite archerIcon;
    public Sprite bannermanIcon;
    public Sprite ogreIcon;

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
    }

    /// <summary>
    /// This is the local path. It wires the preview to this manager and to the turkey so the
    /// preview can later remove itself and spawn quantity enemies.
    /// </summary>
    public void CreateEnemyPreview(TurkeyEnemyPreviewManager previewManager, Enemy enemy, int enemies)
    {
        GameObject preview = Instantiate(enemyPreviewPrefab);
        TurkeyEnemyPreview turkeyEnemyPreview = preview.GetComponent<TurkeyEnemyPreview>();

        turkeyEnemyPreview.enemy = enemy;
        turkeyEnemyPreview.previewManager = this;
        turkeyEnemyPreview.turkey = turkey;
        turkeyEnemyPreview.quantity = enemies;

        // An enemy id outside these four keeps whatever sprite the prefab already has.
        if (enemy.enemyId == EnemyID.Swordsman) turkeyEnemyPreview._image.sprite = swordsmanIcon;
        else if (enemy.enemyId == EnemyID.Archer) turkeyEnemyPreview._image.sprite = archerIcon;
        else if (enemy.enemyId == EnemyID.Bannerman) turkeyEnemyPreview._image.sprite = bannermanIcon;
        else if (enemy.enemyId == EnemyID.Ogre) turkeyEnemyPreview._image.sprite = ogreIcon;

        preview.transform.SetParent(this.transform);
        // The new preview takes the next free slot. With two previews already listed it lands at y
        // = 7 * 2 = 14, and only then is it added as index 2.
        preview.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 7 * previews.Count);
        previews.Add(preview.GetComponent<RectTransform>());

        // SetParent keeps world scale by default and adjusts the local scale to do so. Resetting
        // to one makes the preview match the parent's scale instead.
        preview.GetComponent<RectTransform>().localScale = Vector3.one;
    }

    public void CreateEnemyPreviewOnline(TurkeyEnemyPreviewManager previewManager, Enemy enemy, int enemies)
    {
        string resourcePath = "Prefabs/Enemies/Noobland/Trojan Turkey/Trojan Enemy Preview Timer";
        GameObject preview = PhotonNetwork.InstantiateSceneObject(resourcePath, Vector3.zero, Quaternion.identity, 0, null);

        // An Enemy reference cannot be sent over the network. The RPC therefore carries the
        // preview's view id and a Resources path, and each client resolves both itself.
        int viewId = preview.GetComponent<PhotonView>().viewID;
        string enemyPrefabPath = PUN_PrefabFinder.FindEnemy(enemy.enemyId);

        // PhotonTargets.All includes the sender, so the creating client configures its preview
        // through the same RPC as everyone else.
        PhotonView.RPC("OnPreviewSpawned", PhotonTargets.All, viewId, enemyPrefabPath, enemies);
    }

    [PunRPC]
    public void OnPreviewSpawned(int previewId, string enemyPrefab, int enemies)
    {
        // The enemy is reloaded from Resources by path, so every client sets the same enemyId,
        // icon and spawn target.
        TurkeyEnemyPreview preview = PUN_PhotonObjectFinder.FindViewWithComponent<TurkeyEnemyPreview>(previewId);

        Enemy enemyToSpawn = Resources.Load<Enemy>(enemyPrefab);

        if (enemyToSpawn.enemyId == EnemyID.Swordsman) preview._image.sprite = swordsmanIcon;
        else if (enemyToSpawn.enemyId == EnemyID.Archer) preview._image.sprite = archerIcon;
        else if (enemyToSpawn.enemyId == EnemyID.Bannerman) preview._image.sprite = bannermanIcon;
        else if (enemyToSpawn.enemyId == EnemyID.Ogre) preview._image.sprite = ogreIcon;

        preview.enemy = enemyToSpawn;
        preview.previewManager = this;
        preview.turkey = turkey;
        preview.quantity = enemies;

        preview.transform.SetParent(this.transform);
        preview.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 7 * previews.Count);
        previews.Add(preview.GetComponent<RectTransform>());

        preview.GetComponent<RectTransform>().localScale = Vector3.one;
    }

    /// <summary>
    /// The match is by reference. The matched entry is taken out of the list and its GameObject is
    /// destroyed.
    /// </summary>
    public void RemoveEnemyPreview(RectTransform preview)
    {
        for (int i = 0; i < previews.Count; i++)
        {
            if (preview == previews[i])
            {
                previews.RemoveAt(i);
                Destroy(preview.gameObject);
            }
        }
    }

    public void RearrengePreviews()
    {
        for (int i = 0; i < previews.Count; i++)
        {
            // Each remaining preview tweens to 7 * its new index over 0.5 seconds, with an OutBack
            // overshoot. If index 0 of three is removed, the icons at 7 and 14 slide to 0 and 7.
            previews[i].DOAnchorPosY(7 * i, 0.5f, false).SetEase(Ease.OutBack);
        }
    }
}
