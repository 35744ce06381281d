/*
 * Enemy subclass with a fog flag and empty virtual hooks for fog, chicken luring, gate return and
 * grave spawning.
 */
using UnityEngine;

public class EnemyPunsylvania : Enemy
{
    public bool onFog { get; set; }

    public virtual void Fog(bool inside) { }
    public virtual void Lured(Transform[] chickens) { }
    public virtual void ReturnTargetToGate() { }
    public virtual void SpawnOnGrave(Grave g) { }
}
