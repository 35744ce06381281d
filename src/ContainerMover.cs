/*
 * Scrolls its RectTransform up by move units per second while HasBoss is true, and snaps it back
 * to initialPos whenever y passes finalPos. StartMoving turns scrolling on.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContainerMover : MonoBehaviour
{
    public float initialPos;
    public float finalPos;
    public float move;
    public bool HasBoss;

    void Update()
    {
        if(HasBoss)
        {
            MoveUp();
        }
    }

    public void StartMoving()
    {
        HasBoss = true;
        // Only child counts of 5 or 6 change finalPos; any other count keeps the inspector value.
        int amount = transform.childCount;
        if(amount == 5)
        {
            finalPos = 220;
        }
        if(amount == 6)
        {
            finalPos = 270;
        }
    }

    private void MoveUp()
    {
        float pos;
        pos = GetComponent<RectTransform>().localPosition.y;
        pos += Time.deltaTime * move;
        if (pos > finalPos)
        {
            pos = initialPos;
        }

        GetComponent<RectTransform>().localPosition = new Vector3(GetComponent<RectTransform>().localPosition.x, pos, GetComponent<RectTransform>().localPosition.z);
    }
}
