/*
 * A tab toggle whose on state shows its statistics tab and swaps between two label texts.
 */
using UnityEngine; 
using UnityEngine.UI;

public class StatisticsToggle : Toggle {
	public RectTransform myStatisticsTab;

	public Text deactivatedText;
	public Text activatedText;

	protected override void Start () {
		base.Start();
		onValueChanged.AddListener(ToggleContent);
	}

	public void ToggleContent (bool value) {
		deactivatedText.gameObject.SetActive(! value);
		activatedText.gameObject.SetActive(value);
		myStatisticsTab.gameObject.SetActive(value);
	}

	/// <summary>
	/// Highlighting, by hover or navigation, switches the toggle on, so moving onto a tab opens it.
	/// </summary>
	protected override void DoStateTransition (SelectionState state, bool instant) {
		if (state == SelectionState.Highlighted)
		{
			isOn = true;
		}
		base.DoStateTransition (state, instant);
	}
}
