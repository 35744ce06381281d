/*
 * The bear's two forms; Feral is zero and so the default.
 */
using UnityEngine;

public enum ZombieBearMode
{
    Feral,
    Bipedal
}
