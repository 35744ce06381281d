/*
 * Holds references to an icon image and two text fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatisticsDataContainer : MonoBehaviour {

    public Image ImageComponent;
    public Text NumberTextComponent;
    public Text SupportTextComponent;
}
