/// <summary>
/// Reflects the settings for which PhotonView synchonization should be used.
/// </summary>
public enum ViewSynchronization
{
    /// <summary><see cref="PhotonView"/> synchronization set to off. No messages will be sent.</summary>
    Off,

    /// <summary>
    /// <see cref="PhotonView"/> synchronization set to reliable deltaCompressed. Reduces traffic. Only changed data is sent. All messages are sent reliable, so arrive ordered.
    /// </summary>
    ReliableDeltaCompressed,

    /// <summary>
    /// <see cref="PhotonView"/> synchronization set to unreliable. Only sends changes, no repeat. Least overhead for most cases.
    /// </summary>
    Unreliable,

    /// <summary>
    /// <see cref="PhotonView"/> synchronization set to unreliable on change. Only sends changes, no repeat. Least overhead for most cases. Scale and other unreliable changes don't flag the object!
    /// </summary>
    UnreliableOnChange
}
