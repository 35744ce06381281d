/*
 * Ignores directional move events, so navigation input never changes the scrollbar value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StatisticsScrollbar : Scrollbar
{
	public override void OnMove (AxisEventData eventData)
	{
	}
}
