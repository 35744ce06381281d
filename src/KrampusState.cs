/// <summary>
/// States of the Trollmeria boss.
/// </summary>
public enum KrampusState
{
    Walking,
    Dashing,
    Slipping,
    Crashing,
    Stunned,
    Frozen,
    TakingDamage,
    TeleportingToSky,
    TeleportingToLane,
    Casting,
    Moving,
    Idle,
    Dead
}
