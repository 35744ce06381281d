/*
 * Maps item ids to audio event names, played on the cannon's game object, for firing, loading and
 * cleaning. The fire method also counts the shot in the given player statistics. Ids without a
 * case play nothing and record nothing.
 */
using UnityEngine;

public class CannonSounds : MonoBehaviour
{
    public void PlayFireSoundAndUpdateStatistics(ItemID id, PlayerStatistics statistics)
    {
        switch (id)
        {
            case ItemID.Honeyflask:
                AudioManager.Instance.PlayEvent("Fire_Honey_Flask", gameObject);
                statistics.AddHoneyflaskShot();
                break;
            // Ice bullets are counted as water balloon shots.
            case ItemID.IceBullet:
                AudioManager.Instance.PlayEvent("Fire_Ice_Cube", gameObject);
                statistics.AddWaterballoonShot();
                break;
            case ItemID.CannonBall:
                AudioManager.Instance.PlayEvent("Fire_Cannonball", gameObject);
                statistics.AddCannonballShot();
                break;
            case ItemID.Chicken:
                AudioManager.Instance.PlayEvent("Fire_Chicken", gameObject);
                statistics.AddChickenShot();
                break;
        }
    }

    /// <summary>
    /// Plays load sounds only; loading statistics are recorded by the caller.
    /// </summary>
    public void PlayLoadSound(ItemID id)
    {
        switch (id)
        {
            case ItemID.BlackPowder:
                AudioManager.Instance.PlayEvent("Load_Gunpowder", gameObject);
                break;
            case ItemID.CannonBall:
                AudioManager.Instance.PlayEvent("Load_Cannonball", gameObject);
                break;
            case ItemID.Honeyflask:
                AudioManager.Instance.PlayEvent("Load_Honey_Flask", gameObject);
                break;
            // Ice bullets and water balloons share the ice cube load event.
            case ItemID.IceBullet:
            case ItemID.WaterBalloon:
                AudioManager.Instance.PlayEvent("Load_Ice_Cube", gameObject);
                break;
            case ItemID.Chicken:
                AudioManager.Instance.PlayEvent("Load_Chicken", gameObject);
                break;
        }
    }

    public void PlayCleanSound(ItemID id)
    {
        switch (id)
        {
            case ItemID.Honeyflask:
                AudioManager.Instance.PlayEvent("Clean_Honey_Flask", gameObject);
                break;
            case ItemID.IceBullet:
                AudioManager.Instance.PlayEvent("Clean_Ice_Cube", gameObject);
                break;
            case ItemID.CannonBall:
                AudioManager.Instance.PlayEvent("Clean_Cannonball", gameObject);
                break;
            // Chickens use the same clean event as cannonballs.
            case ItemID.Chicken:
                AudioManager.Instance.PlayEvent("Clean_Cannonball", gameObject);
                break;
        }
    }
}
