/*
 * Marks a ladder's trigger for the players. The body of the ladder lets a player climb on pressing
 * up or down; its tip (isTip) is the top, where pressing down drops the player through the solid
 * collider `col` onto the ladder; a stairs platform (isStairsPlatform) is ground the player may
 * stand on without leaving the ladder. PlayerInteractions and PlayerMove read the flags and col.
 */
using UnityEngine;

public class Stairs : MonoBehaviour
{
    public bool isStairsPlatform;
    public bool isTip;
    public Collider2D col;
}
