/*
 * Holds a list of PlayerStatistics components assigned in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameStatistics : MonoBehaviour
{
    public List<PlayerStatistics> PlayerStatistics;

    public void FetchPlayerStatistics()
    {

    }
}
