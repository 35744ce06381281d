/*
 * An upgradable item that also references a Bullet and streams its state through the base
 * serializer.
 */
using UnityEngine;

public class ItemBullet : UpgradableItem
{
    public Bullet bullet;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
