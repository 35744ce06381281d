/*
 * Gives a slot an input module whose Process does nothing; while IsNavigationLocked is set,
 * UpdateModule skips the base update and runs only the cancel handler for its device kind.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CharacterSelectInputModule : UniversalInputModule {

    public bool IsNavigationLocked { get; set; }

    public override void Process()
    {
        // Left blank to override base class logic.
	}

    public override void UpdateModule()
    {
		if (IsNavigationLocked == false) 
		{
			base.UpdateModule();
		} 
		else 
		{
			if (playerNumber != PlayerNumber.Keyboard)
				ControllerCancelInput();
			else
				KeyboardCancelInput();
		}
    }
}
