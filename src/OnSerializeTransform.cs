/*
 * Chooses which transform parts are synchronized, singly, paired, or all.
 */
using System.ComponentModel;

/// <summary>
/// Transform Component synchronization Options
/// </summary>
public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
};
