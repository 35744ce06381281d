/*
 * Copies the main camera's orthographic size to this camera once at start.
 */
using UnityEngine;

public class TutorialCamera : MonoBehaviour
{
    private Camera _myCam;


    void Start()
    {
        _myCam = gameObject.GetComponent<Camera>();
        _myCam.orthographicSize = Camera.main.orthographicSize;
    }
}
