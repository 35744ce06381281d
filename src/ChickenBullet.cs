/*
 * A chicken shot that lands on something on layer 8 spawns a roasted chicken just above its area
 * and destroys itself after 3 seconds. If the shot touches an existing RoastedChicken, it tells
 * that chicken to destroy itself.
 */
using UnityEngine;

public class ChickenBullet : Bullet
{
    public PlayerShot Shot { get; set; }
    public GameObject roastedChicken;

    #region Collisions

    public override void OnTriggerEnter2D(Collider2D other)
    {
        base.OnTriggerEnter2D(other);

        if (other.gameObject.layer == 8)
        {
            var position = aoe.transform.position;
            // Puts the roasted chicken 0.4 units above the area's centre, keeping the area's x and
            // z.
            var offsetY = 0.4f;
            var normalPos = new Vector3(position.x, aoe.transform.position.y + offsetY, position.z);
            InstantiateRoastedChicken(normalPos);

            DestroyChicken();
        }
        if (other.GetComponent<RoastedChicken>())
        {
            other.GetComponent<RoastedChicken>().DestroyThis();
        }
    }

    /// <summary>
    /// Offline, the chicken comes from the prefab field. Online, only the master client creates it,
    /// as a networked scene object loaded by resource path, so each client sees one shared chicken.
    /// </summary>
    public void InstantiateRoastedChicken(Vector3 position)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            Instantiate(roastedChicken, position, Quaternion.identity);
            return;
        }

        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.InstantiateSceneObject("Prefabs/Ammos/Punsylvania/PFAB_RoastedChicken", position, Quaternion.identity, 0, null);
        }
    }

    public void DestroyChicken()
    {
        DestroySelf(3f);
    }
    #endregion
}
