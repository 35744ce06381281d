/*
 * Moves the object around its waypoints in a loop. After waitTime, it tweens with DOTween to the
 * next waypoint over flyTime using easeMode, and the tween's completion starts the next wait.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Ease = DG.Tweening.Ease;

public class WaypointFlyingObject : MonoBehaviour
{
    public List<Transform> waypoints;
    public Ease easeMode;
    public float flyTime =1.0f;
    public float waitTime =1.0f;
	public int CurrentIndex { get; set; }
    
    public Transform FirstWaypoint { get; set; }

    private void Start()
    {
        // Needs at least one waypoint. Starting at index 0 makes the first move go to waypoint 1.
        FirstWaypoint = waypoints[0];
		CurrentIndex = 0;

        StartMoving();

    }
	
	public void StartMoving()
	{
		StartCoroutine(MoveToNextWaypoint());
	}

    public IEnumerator MoveToNextWaypoint()
    {
        yield return new WaitForSeconds(waitTime);
        CurrentIndex = NextIndex();

        Vector2 nextPosition = waypoints[CurrentIndex].position;
        transform.DOLocalMove(nextPosition, flyTime).SetEase(easeMode).OnComplete(delegate { StartCoroutine(MoveToNextWaypoint()); });

    }

    /// <summary>
    /// Wraps after the last index: with 3 waypoints the sequence runs 1, 2, 0, 1.
    /// </summary>
    private int NextIndex()
    {
        int nextIndex = CurrentIndex;

        if (nextIndex == waypoints.Count - 1)
        {
            return 0;
        }
        nextIndex++;
        return nextIndex;
    }
}
