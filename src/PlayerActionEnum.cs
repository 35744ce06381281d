/// <summary>
/// Movement, jumping, interaction and other player actions, in declared order.
/// </summary>
public enum PlayerActionEnum{

    MoveLeft, 
    MoveRight,
    MoveUp,
    MoveDown,
    Jump,
    Interact,
    CannonInteract,
    ComNeed,
    ComIGet,
    Swap
}
