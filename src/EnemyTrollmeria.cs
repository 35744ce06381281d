/*
 * Enemy subclass with a frozen flag and empty, overridable Freeze and Unfreeze hooks.
 */
using UnityEngine;

public class EnemyTrollmeria : Enemy
{
    public bool IsFrozen { get; set; }

    public virtual void Freeze() { }
    public virtual void Unfreeze() { }
}
