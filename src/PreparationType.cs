/*
 * Three preparation modes, numbered 0 to 2 in declared order.
 */
using UnityEngine;

/// <summary>
/// Variable that tells how to prepare each sound event
/// </summary>
public enum PreparationType 
{
    Preparation_Load, 
    Preparation_Unload, 
    Preparation_LoadAndDecode
}
