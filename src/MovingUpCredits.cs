/*
 * Moves its RectTransform up by Speed units every rendered frame, so the scroll rate depends on
 * the frame rate.
 */
using UnityEngine;

public class MovingUpCredits : MonoBehaviour
{
    public float Speed;
    public RectTransform rect;

    void Start()
    {
        rect = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        float si = rect.anchoredPosition.y;
        si+=(Speed);
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x,si);
    } 
}
