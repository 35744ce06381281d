/// <summary>
/// States of the zombie bear in its bipedal form. None is zero, so the state is harmless until the
/// master client first synchronises it.
/// </summary>
public enum BipedalStates
{
    None,
    Intro,
    Idle,
    Walking,
    AttackingMelee,
    AttackingRanged,
    TakingDamage,
    Defending,
    ChasingChicken,
    LiftingChicken,
    Eating,
    Satiated,
    Transforming,
    Digging,
    Underground,
    Climbing,
    RisingGraves,
    Dying,
    Dead
}
