/// <summary>Options for networking-targets (100% same as existing/public UnityEngine.RPCMode).</summary>
public enum ReceiverGroup : byte
{
    /// <summary>Messages are sent to the other players in the room. The user who sent them won't get his own messages back.</summary>
    Others,

    /// <summary>Messages are sent to all players in the room, including you (the sender).</summary>
    All,

    /// <summary>Messages are only sent to the Master Client (a player who is also in the room).</summary>
    MasterClient
}
