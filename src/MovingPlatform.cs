/*
 * Moves a platform at moveSpeed toward each point in turn. It waits timeToMove seconds at each
 * point, then goes on to the next, wrapping from the last point back to index 0 forever.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour {

    public GameObject platform;
    public float moveSpeed;
    Transform currentPoint;
    public Transform[] points;
    public int pointSelection = 0;
    private float timer = 0;
    public float timeToMove;


    // Use this for initialization
    void Start () {
        // pointSelection sets the first target and must be a valid index into points.
        currentPoint = points[pointSelection];
	}
	
	// Update is called once per frame
	void Update () {
        platform.transform.position = Vector3.MoveTowards(platform.transform.position, currentPoint.position, Time.deltaTime * moveSpeed);

        // MoveTowards lands exactly on the target, so this equality check is met once the platform
        // arrives.
        if(platform.transform.position == currentPoint.position)
        {
            timer += Time.deltaTime;
            if (timer > timeToMove)
            {
                timer = 0;
                pointSelection++;
                // Wraps around: with 3 points the order runs 0, 1, 2, 0, and so on.
                if (pointSelection == points.Length)
                {
                    pointSelection = 0;
                }

                currentPoint = points[pointSelection];
            }

        }
        
	}
}
