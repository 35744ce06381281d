/*
 * A water balloon hit leaves an ice patch at the balloon's area and freezes every enemy listed in
 * that area. Any trigger the balloon enters disables ice it touches and destroys the balloon after
 * 3 seconds.
 */
using UnityEngine;

public class WaterBalloonBullet : Bullet
{
    public PlayerShot Shot { get; set; }
    public GameObject icePrefab;
    public float durationTime;
    private Animator Anim;

    public override void Start()
    {
        base.Start();
    }

    public override void BulletHit()
    {
        base.BulletHit();

        // The ice gets its duration and the affected area, and the area keeps a reference back to
        // the ice.
        GameObject goIce = Instantiate(icePrefab, aoe.transform.position, Quaternion.identity);
        goIce.GetComponent<WaterBalloonIce>().duration = durationTime;
        goIce.GetComponent<WaterBalloonIce>().AreaBeingAffected = aoe;
        aoe.Ice = goIce.GetComponent<WaterBalloonIce>();
        goIce.SetActive(true);

        FreezeEnemies(goIce);
    }


    public override void OnTriggerEnter2D(Collider2D other)
    {
        base.OnTriggerEnter2D(other);

        if (other.GetComponent<WaterBalloonIce>())
        {
            other.GetComponent<WaterBalloonIce>().Disabled();
        }

        DestroySelf(3f);
    }

    /// <summary>
    /// Each enemy in the area is cast to EnemyTrollmeria, recorded as frozen on this ice, counted
    /// once in the FROZEN_ENEMIES stat, and frozen.
    /// </summary>
    public void FreezeEnemies(GameObject ice)
    {
        var achievementController = FindObjectOfType<AchievementController>();
        for (int i = 0; i < aoe.enemies.Count; i++)
        {
            EnemyTrollmeria enemy = (EnemyTrollmeria)aoe.enemies[i];
            ice.GetComponent<WaterBalloonIce>().frozenEnemies.Add(enemy);
            achievementController.StoreStat(StatsConstants.FROZEN_ENEMIES.ToString(), 1);
            enemy.Freeze();
        }
    }
}
