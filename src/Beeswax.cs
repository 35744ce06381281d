/*
 * Runs a timed slowing zone: enemies entering its trigger get reduced attack and move speed, and
 * the reduction is undone when they leave or when the zone ends. Start schedules the end sound,
 * the debuff icon fade and the main sprite fade. That fade's completion calls DestroyThis, which
 * restores every still-tracked enemy before removing the object. Disabled is an early end that
 * does the same restore after a short fade.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Beeswax : MonoBehaviour {
    public float nerfedAttackSpeed { get; set; }
    public float nerfedMoveSpeed { get; set; }
    public float duration;

    SpriteRenderer Spr;
    List<Enemy> enemiesAffected = new List<Enemy>();
    public Transform debuffText;
    public SpriteRenderer[] debuffSprites;

    void Awake() {
        Spr = GetComponent<SpriteRenderer>();
        debuffText.transform.localPosition = new Vector3(0f, 0f, 0f);
        // The debuff text starts at the local origin and rises 3 units over 0.7 seconds.
        debuffText.transform.DOLocalMoveY(3.0f, 0.7f).SetEase(Ease.OutBack);
        for (int i = 0; i < debuffSprites.Length; i++) {
            debuffSprites[i].color = new Color(1f, 1f, 1f, 0f);
            debuffSprites[i].DOFade(1f, 0.5f);
        }
    }

    void Start() {
        PlayEndSoundBeforeFade();
        // With duration 5, the end sound and the icon fade start at 4.5 s, this fade runs from 5 s
        // to 6 s, and DestroyThis then runs.
        Spr.DOFade(0f,1.0f)
           .SetDelay(duration)
           .OnComplete(DestroyThis);
        for (int i = 0; i < debuffSprites.Length; i++)
            debuffSprites[i].DOFade(0f, 0.5f)
                            .SetDelay(duration - 0.5f);
    }

    private void NerfEnemy(Collider2D col) {
        Enemy enemy = col.GetComponent<Enemy>();
        if ( PhotonNetwork.connectionState == ConnectionState.Disconnected ) {
            // Offline the enemy is slowed directly; when connected, the enemy's master-client path
            // is used instead.
            enemy.HoneyNerf(nerfedAttackSpeed, nerfedMoveSpeed);
        } else {
            enemy.MasterClientNerfAll(nerfedAttackSpeed, nerfedMoveSpeed);
        }

        enemiesAffected.Add( enemy );
    }

    public void PlayEndSoundBeforeFade()
    {
        float delay = duration - 0.5f;
        AudioManager.Instance.PlayEvent("HoneyFlask_End_Effect", gameObject, delay);
    }
    
    private void DestroyThis() {
        //RESET ALLL THE NERFED ENEMIES SPEED
        for (int i = 0; i < enemiesAffected.Count; i++) {
            if ( enemiesAffected[i] != null ) {
                enemiesAffected[i].BuffedAttackSpeed(nerfedAttackSpeed);
                enemiesAffected[i].BuffedMoveSpeed(nerfedMoveSpeed);
                enemiesAffected[i].UnHoney();
            }
        }

        DestroyImmediate(gameObject);
    }

    public void Disabled() {
        // Killing without completing stops the pending fade, so its OnComplete DestroyThis does
        // not run after this early end.
        DOTween.Kill(Spr, false);
        Spr.DOFade(0f, 0.1f);

        for (int i = 0; i < enemiesAffected.Count; i++) {
            if ( enemiesAffected[i] != null ) {
                enemiesAffected[i].BuffedAttackSpeed(nerfedAttackSpeed);
                enemiesAffected[i].BuffedMoveSpeed(nerfedMoveSpeed);
                enemiesAffected[i].UnHoney();
            }
        }

        Destroy(gameObject, 0.1f);
    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.GetComponent<Enemy>()) {
            NerfEnemy(other);
        }
    }

    void OnTriggerExit2D(Collider2D other) {
        if ( other.GetComponent<Enemy>() ) {
            Enemy enemy = other.GetComponent<Enemy>();
            enemy.BuffedMoveSpeed( nerfedMoveSpeed );
            enemy.BuffedAttackSpeed( nerfedAttackSpeed );
            enemy.UnHoney();
            for (int i = 0; i < enemiesAffected.Count; i++) {
                // Removing the exited enemy keeps DestroyThis or Disabled from restoring its speed
                // a second time.
                if ( enemiesAffected[i] == enemy ) {
                    enemiesAffected.RemoveAt( i );
                }
            }
        }
    }
}
