/*
 * The event system of one character select slot. Every slot has its own, each driven by its own
 * player's input module, so while it updates it makes itself EventSystem.current and then gives
 * the previous current back. lastObject keeps the slot's selection while a popup borrows the input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CharacterSelectEventSystem : EventSystem
{
    public GameObject lastObject;

    protected override void Update()
    {
        EventSystem previous = current;
        current = this;
        base.Update();
        current = previous;
    }
}
