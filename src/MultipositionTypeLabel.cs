/*
 * Labels for a dropdown; values run 0, 1, 2 in declared order.
 */
using UnityEngine;

/// <summary>
/// Enum used in the dropDown selector
/// </summary>
public enum MultiPositionTypeLabel
{
    Simple_Mode = 0,
    Large_Mode,
    MultiPosition_Mode
}
