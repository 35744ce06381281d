/// <summary>
/// Controls how ownership request are dealt with on a PhotonView.
/// </summary>
public enum OwnershipOption
{
    /// <summary>Ownership can't be taken away from the current owner.</summary>
    Fixed,

    /// <summary>Ownership can be taken away from the current owner, but only by means of a takeover by the new owner.</summary>
    Takeover,

    /// <summary>Ownership can be taken away from the current owner. The current owner can deny ownership being taken away.</summary>
    Request
}
