using UnityEngine;

public class UIObject : MonoBehaviour {

	public string menuTitle;

	/// <summary>
	/// When the panel is opened, this panel is used to select items.
	/// </summary>
	public bool selectFirstChild;


	/// <summary>
	/// When the back button is used this object will be used
	/// </summary>
	public UIObject previousMenu;
}
