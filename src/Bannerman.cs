/*
 * Noobland's special enemy, the bearer who buffs the enemies around him. He walks, attacks and dies as the
 * Swordsman does. While he lives, each enemy within buffRadius of him that is not buffed is buffed for his
 * BuffTime: it walks and attacks faster by the given percentages and the level statistics count it; then its
 * normal speeds come back. Online only the master buffs; each enemy sends its speed with OnPhotonSerializeView.
 */
using System.Collections;
using UnityEngine;

public class Bannerman : Swordsman
{
    [Header("Buff of the enemies within buffRadius: speeds up by these percentages for BuffTime")]
    public float buffRadius;
    public float moveSpeedBuff;
    public float attackSpeedBuff;

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (IsDead || (PhotonNetwork.connectionState != ConnectionState.Disconnected && !PhotonNetwork.isMasterClient))
            return;

        foreach (Collider2D col in Physics2D.OverlapCircleAll(Tr.position, buffRadius))
        {
            Enemy enemy = col.GetComponent<Enemy>();
            if (enemy != null && enemy != this && !enemy.IsBuffed && !enemy.IsDead)
            {
                enemy.StartCoroutine(Buff(enemy));    // on the enemy, so the buff ends even once he is gone
            }
        }
    }

    private IEnumerator Buff(Enemy enemy)
    {
        enemy.IsBuffed = true;
        enemy.BuffedMoveSpeed(moveSpeedBuff);
        enemy.BuffedAttackSpeed(attackSpeedBuff);
        FindObjectOfType<LevelStatistics>().AddEnemyBuffed(1);

        yield return new WaitForSeconds(BuffTime);

        enemy.NormalMoveSpeed();
        enemy.NormalAttackSpeed();
        enemy.IsBuffed = false;
    }
}
