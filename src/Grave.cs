/*
 * A Punsylvania graveyard. Activated, it raises its dead: `enemiesPerActivation` copies of
 * `enemyPrefab` climb out of it one after another, with random gaps, and march toward `gate`; they
 * are added to the level's enemy count. A battery holder activates its graves when its battery runs
 * flat (Activate), and the mad doctor's spell activates one (SpellCast), marking it UnderSpell until
 * its dead have risen, which turns them yellow. A disabled grave (during tutorials and the boss
 * level's intro) ignores both. Activation runs on every client, since the holder and the doctor
 * call it through RPCs; offline the enemies are made locally, online the master makes them as
 * scene objects and an RPC lets every client place and start each one.
 */
using System.Collections;
using UnityEngine;

public class Grave : MonoBehaviour
{
    public EnemyPunsylvania enemyPrefab;
    public int enemiesPerActivation = 1;
    public Transform gate;
    public bool isRightSide;

    public bool UnderSpell { get; set; }
    public bool IsEnabled { get; set; }
    public PhotonView PhotonView { get; set; }

    private void Awake()
    {
        PhotonView = GetComponent<PhotonView>();
        IsEnabled = true;
    }

    public void Enabled()
    {
        IsEnabled = true;
    }

    public void Disabled()
    {
        IsEnabled = false;
    }

    public void SpellCast()
    {
        if (!IsEnabled)
            return;

        UnderSpell = true;
        LevelStatistics.Instance.GraveyardSpawnedByMadScientist();
        StartCoroutine(RaiseDead());
    }

    public void Activate()
    {
        if (!IsEnabled)
            return;

        LevelStatistics.Instance.GraveyardSpawned();
        StartCoroutine(RaiseDead());
    }

    private IEnumerator RaiseDead()
    {
        var enemyManager = LevelManager.Instance.EnemyManagerInstance;
        enemyManager.AddEnemy(enemiesPerActivation);
        enemyManager.enemiesAlive += enemiesPerActivation;
        AudioManager.Instance.PlayEvent("Graveyard_Spawn", gameObject);

        for (int i = 0; i < enemiesPerActivation; i++)
        {
            if (LevelManager.Instance.isGameOver)
                break;

            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                RiseEnemy(Instantiate(enemyPrefab, transform.position, Quaternion.identity));
            }
            else if (PhotonNetwork.isMasterClient)
            {
                string prefabName = PUN_PrefabFinder.FindEnemy(enemyPrefab.enemyId);
                var enemyGo = PhotonNetwork.InstantiateSceneObject(prefabName, transform.position, Quaternion.identity, 0, null);
                PhotonView.RPC("OnEnemyRisen", PhotonTargets.All, enemyGo.GetComponent<PhotonView>().viewID);
            }

            yield return new WaitForSeconds(Random.Range(0.6f, 2f));
        }

        UnderSpell = false;
    }

    [PunRPC]
    public void OnEnemyRisen(int enemyViewId)
    {
        RiseEnemy(PUN_PhotonObjectFinder.FindViewWithComponent<EnemyPunsylvania>(enemyViewId));
    }

    /// <summary>
    /// Turns the enemy toward the gate, then lets it climb out of this grave.
    /// </summary>
    private void RiseEnemy(EnemyPunsylvania enemy)
    {
        enemy.ForceStart(isRightSide, gate);
        enemy.SpawnOnGrave(this);
    }
}
