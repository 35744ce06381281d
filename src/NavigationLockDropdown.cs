/*
 * Blocks menu cancel handling from the moment this object is enabled until it is destroyed, then
 * restores it if a MenuManager remains.
 */
using UnityEngine;

public class NavigationLockDropdown : MonoBehaviour
{
	private void OnEnable()
	{
		FindObjectOfType<MenuManager>().CanNavigate = false;
	}

	private void OnDestroy()
	{
		var menuManager = FindObjectOfType<MenuManager>();

		if (menuManager != null)
		{
			menuManager.CanNavigate = true;
		}
	}
}
