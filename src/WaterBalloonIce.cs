/*
 * A temporary ice patch that speeds up enemies standing on it and, when it ends, undoes that
 * change and unfreezes the enemies in frozenEnemies. Awake raises and fades in the debuff sprites.
 * Start schedules the patch's own fade-out, which ends in DestroyThis. The trigger callbacks apply
 * or reverse a move-speed change of 500 for each enemy, and enemiesAffected records who still
 * holds it. The change is applied locally when Photon is disconnected and through the MasterClient
 * calls otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class WaterBalloonIce : MonoBehaviour
{
    public float duration;
    SpriteRenderer Spr;
    public Transform debuffSpriteTr;

    public SpriteRenderer[] debuffSprites;
    
    /// <summary>
    /// Enemies that currently hold this patch's speed change; OnTriggerExit2D and DestroyThis
    /// reverse it only for enemies listed here.
    /// </summary>
    List<Enemy> enemiesAffected = new List<Enemy>();
    public List<EnemyTrollmeria> frozenEnemies = new List<EnemyTrollmeria>();



    public AreaOfEffect AreaBeingAffected { get; set; }

    private void Awake()
    {
        Spr = GetComponent<SpriteRenderer>();

        debuffSpriteTr.localPosition = new Vector3(0,0,0);
        // The debuff icon starts at the patch's origin and rises 2 units over 0.7 s with an
        // overshoot ease.
        debuffSpriteTr.DOLocalMoveY(2,.7f).SetEase(Ease.OutBack);

        for (int i = 0; i < debuffSprites.Length; i++)
        {
            debuffSprites[i].color = new Color(1,1,1,0);
            debuffSprites[i].DOFade(1,0.5f);

        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // For example, with duration 3 the patch stays opaque for 3 s, fades over the next 1 s,
        // then DestroyThis runs at about 4 s.
        Spr.DOFade(0f, 1f).SetDelay(duration).OnComplete(DestroyThis);

        for (int i = 0; i < debuffSprites.Length; i++)
        {
       
            // The delay of duration minus 0.5 makes the icons finish fading exactly when the main
            // sprite begins to fade; with duration 3 they fade from 2.5 s to 3 s.
            debuffSprites[i].DOFade(0f, 0.5f).SetDelay(duration-.5f); ;

        }
    }

    void BuffEnemy(Collider2D col)
    {
        Enemy e = col.GetComponent<Enemy>();
        // Offline games change speed directly; online games route the change through the
        // master-client variant so all peers agree.
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            e.BuffedMoveSpeed(500);
        else
            e.MasterClientBuffMoveSpeed(500);

            enemiesAffected.Add(e);
        
    }
    void UnbuffEnemy(Collider2D col)
    {
        Enemy e = col.GetComponent<Enemy>();
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        
            e.NerfedMoveSpeed(500);
        
        else

            e.MasterClientNerfMoveSpeed(500);

        // Drops the enemy from the list so DestroyThis does not reverse its speed a second time.
        for (int i = 0; i < enemiesAffected.Count; i++)
        {
            if (enemiesAffected[i] == e)
                enemiesAffected.RemoveAt(i);
        }

    }
    void DestroyThis()
    {
        AudioManager.Instance.PlayEvent("WaterBalloon_End_Effect", this.gameObject);

        GetComponent<Collider2D>().enabled = false;

        for (int i = 0; i < enemiesAffected.Count; i++)
        {
            // Null checks skip enemies already destroyed while standing on the patch.
            if (enemiesAffected[i] != null && PhotonNetwork.connectionState == ConnectionState.Disconnected)
                enemiesAffected[i].NerfedMoveSpeed(500);
            else if (enemiesAffected[i] != null)
                enemiesAffected[i].MasterClientNerfMoveSpeed(500);
        }
        for (int i = 0; i < frozenEnemies.Count; i++)
        {
            if (frozenEnemies[i] != null)
                frozenEnemies[i].Unfreeze();
        }
        // AreaBeingAffected must be assigned before this runs; clearing its Ice reference lets the
        // area accept a new patch.
        AreaBeingAffected.Ice = null;
        DestroyImmediate(this.gameObject);
    }

    /// <summary>
    /// Ends the patch early: it unfreezes enemies and fades out over 0.1 s, but it does not reverse
    /// speed changes.
    /// </summary>
    public void Disabled()
    {
        for (int i = 0; i < frozenEnemies.Count; i++)
        {
            frozenEnemies[i].Unfreeze();
        }
        Spr.DOKill(false);
        Spr.DOFade(0f, .1f);
        Destroy(this.gameObject, 0.1f);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Enemy>())
        {
            EnemyTrollmeria enemy = other.GetComponent<EnemyTrollmeria>();

            // A frozen enemy that enters is not sped up and is not added to enemiesAffected.
            if (!enemy.IsFrozen)
                BuffEnemy(other);
        }
    }
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<Enemy>())
        {
            // Only enemies this patch actually sped up are reversed, so an enemy that entered
            // while frozen keeps its speed.
            if (enemiesAffected.Contains(other.GetComponent<Enemy>()))
                UnbuffEnemy(other);
        }
    }
}
