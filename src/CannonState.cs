/// <summary>
/// States of a cannon, synchronised through its photon stream.
/// </summary>
public enum CannonState
{
    Empty,
    Ready,
    Dirty,
    Cleaning,
    AwaitingBullets
}
