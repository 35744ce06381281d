/// <summary>
/// Every item that can be carried, crafted or loaded into a cannon; None is zero.
/// </summary>
public enum ItemID
{
    None,
    RawBlackPowder,
    BlackPowder,
    Ore,
    MeltedOre,
    CannonBall,
    Honeycomb,
    Honeyflask,
    Torch,
    WaterBalloon,
    IceBullet,
    Egg,
    Chicken,
    Battery
}
