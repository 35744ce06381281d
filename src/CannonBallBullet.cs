/*
 * When the ball enters a trigger on layer 8, it freezes its body, damages each enemy in the aoe
 * list, shakes every CameraShake and destroys itself after 3 seconds. A BulletHit also destroys it
 * after 3 seconds.
 */
using UnityEngine;

public class CannonBallBullet : Bullet 
{
	public int damage;
	public float timeToExpire;
	public PlayerShot Shot { get; set; }

    #region Collisions

    public override void OnTriggerEnter2D(Collider2D other)
    {
        base.OnTriggerEnter2D(other);

        if (other.gameObject.layer == 8)
        {
            // The body is made kinematic and taken out of simulation so the ball stays in place
            // during the 3-second delay before it is removed.
            rb.isKinematic = true;
            rb.simulated = false;
            DoDamage();
            var cameraShakes = FindObjectsOfType<CameraShake>();
            foreach (var shake in cameraShakes)
            {
                shake.Shake(0.235f, 0.010f);
            }
            DestroySelf(3f);
        }
    }

    public override void BulletHit()
    {
        base.BulletHit();

        DestroySelf(3f);
    }
    #endregion

    public void DoDamage()
    {
        for (int i = 0; i < aoe.enemies.Count; i++)
        {
            // Offline, damage is applied directly. Online, only the master client sends a
            // TakeDamage RPC to all clients with the shot id, so other clients apply nothing here.
            if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                aoe.enemies[i].TakeDamage(damage, Shot);
            }
            else if(PhotonNetwork.isMasterClient)
            {
                var shotId = Shot.Id;
                var enemy = aoe.enemies[i];

                enemy.PhotonView.RPC("TakeDamage", PhotonTargets.All, damage, shotId);
            }
        }
    }
}
