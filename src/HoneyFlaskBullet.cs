/*
 * A honey flask that hits something on layer 8 leaves a Beeswax at its area centre, copying its
 * duration and speed reductions onto it. The flask disables any Beeswax it touches and destroys
 * itself after 3 seconds on every trigger entry.
 */
using UnityEngine;

public class HoneyFlaskBullet : Bullet
{
	public float durationTime;
	public GameObject beeswax;
	private float _timer;

    /// <summary>
    /// Both reductions are percentages from 1 to 100 and are passed to the Beeswax unchanged.
    /// </summary>
    [Header("In Percentage")]
    [Range(1f, 100f)]
    public float nerfedAttackSpeed;

    [Range(1f, 100f)]
    public float nerfedMoveSpeed;

    public PlayerShot Shot { get; set; }

    public override void OnTriggerEnter2D(Collider2D other)
    {
        base.OnTriggerEnter2D(other);
        
        if (other.gameObject.layer == 8)
        {
            GameObject goBeeswax = Instantiate(beeswax, aoe.transform.position, Quaternion.identity);
            goBeeswax.GetComponent<Beeswax>().duration = durationTime;
            goBeeswax.GetComponent<Beeswax>().nerfedMoveSpeed = nerfedMoveSpeed;
            goBeeswax.GetComponent<Beeswax>().nerfedAttackSpeed = nerfedAttackSpeed;
        }

        if (other.GetComponent<Beeswax>())
        {
            other.GetComponent<Beeswax>().Disabled();
        }

        DestroySelf(3f);
    }
}
