/*
 * Fixed values 0 to 4; Default is 0, and Unavailable is set apart as 4.
 */
using UnityEngine;

/// <summary>
/// Variable that tells The realitonship between the Sound and GameObject through RTPC
/// </summary>
public enum RTPCValue_type
{
    RTPCValue_Default = 0,
    RTPCValue_Global = 1,
    RTPCValue_GameObject = 2,
    RTPCValue_PlayingID = 3,

    RTPCValue_Unavailable = 4,
}
