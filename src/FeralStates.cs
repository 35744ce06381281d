/// <summary>
/// States of the zombie bear in its feral form; None is zero.
/// </summary>
public enum FeralStates
{
    None,
    Idle,
    Running,
    Attacking,
    TakingDamage,
    ChasingChicken,
    Eating,
    Satiated,
    Transforming,
    Digging,
    Underground,
    Climbing,
    Roaring,
    Dying,
    Dead
}
