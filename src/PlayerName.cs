/*
 * Holds two text mesh references, a main one and a shadow one.
 */
using UnityEngine;

public class PlayerName : MonoBehaviour
{
    public TextMesh MainTextMesh;
    public TextMesh ShadowTextMesh;
}
