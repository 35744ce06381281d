/*
 * Marks a button of the keyboard bindings list, so MenuManager keeps the settings menu open when a
 * cancel arrives while one of them is selected.
 */
using UnityEngine;

public class KeybindButton : MonoBehaviour
{
}
