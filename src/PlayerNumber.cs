/*
 * Maps each player slot to an input source; Unassigned, declared last, marks a slot with none.
 */
using UnityEngine;

public enum PlayerNumber{
    First,      // XInput.XboxController 1
    Second,     // XInput.XboxController 2
    Third,      // XInput.XboxController 3
    Fourth,     // XInput.XboxController 4
    Keyboard,   // Teclado
    Player1 = First, XboxPlayer1 = First, InputOne = First,
    KeyboardMouse = Keyboard, KeyboardAndMouseUI = Keyboard, InputTwo = Keyboard,

    Unassigned
}
