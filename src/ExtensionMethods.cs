/*
 * Adds a GameObject check that reports whether the object carries a CharacterSelect component.
 */
using UnityEngine;

public static class ExtensionMethods {

	public static bool IsCharacterSelectScreen(this GameObject go) {
		return go.GetComponent<CharacterSelect>() != null;
	}
}
