/*
 * The keyboard player's bindable actions, one per PlayerActionEnum value and named after it. The
 * constructor gives the default keys; Load replaces them with the bindings saved in
 * Prefs.KeyboardKeybindings.
 */
using InControl;

public class CharacterActions : PlayerActionSet
{
    public PlayerAction MoveLeft;
    public PlayerAction MoveRight;
    public PlayerAction MoveUp;
    public PlayerAction MoveDown;
    public PlayerAction Jump;
    public PlayerAction Interact;
    public PlayerAction CannonInteract;
    public PlayerAction ComNeed;
    public PlayerAction ComIGet;
    public PlayerAction Swap;

    public CharacterActions()
    {
        MoveLeft = CreatePlayerAction(PlayerActionEnum.MoveLeft.ToString());
        MoveRight = CreatePlayerAction(PlayerActionEnum.MoveRight.ToString());
        MoveUp = CreatePlayerAction(PlayerActionEnum.MoveUp.ToString());
        MoveDown = CreatePlayerAction(PlayerActionEnum.MoveDown.ToString());
        Jump = CreatePlayerAction(PlayerActionEnum.Jump.ToString());
        Interact = CreatePlayerAction(PlayerActionEnum.Interact.ToString());
        CannonInteract = CreatePlayerAction(PlayerActionEnum.CannonInteract.ToString());
        ComNeed = CreatePlayerAction(PlayerActionEnum.ComNeed.ToString());
        ComIGet = CreatePlayerAction(PlayerActionEnum.ComIGet.ToString());
        Swap = CreatePlayerAction(PlayerActionEnum.Swap.ToString());

        // Arrows move, as they navigate the menus; Z, X and C are the menus' first three action keys.
        MoveLeft.AddDefaultBinding(Key.LeftArrow);
        MoveRight.AddDefaultBinding(Key.RightArrow);
        MoveUp.AddDefaultBinding(Key.UpArrow);
        MoveDown.AddDefaultBinding(Key.DownArrow);
        Jump.AddDefaultBinding(Key.Z);
        Interact.AddDefaultBinding(Key.X);
        CannonInteract.AddDefaultBinding(Key.C);
        ComNeed.AddDefaultBinding(Key.A);
        ComIGet.AddDefaultBinding(Key.D);
        Swap.AddDefaultBinding(Key.Tab);
    }
}
