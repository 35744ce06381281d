/*
 * The movement tuning a player character shares, kept as an asset: run speed, jump height and the
 * grace time for a jump just after leaving the ground, ladder speeds up and down, and the force of
 * a throw. PlayerMove copies the values on start; PlayerInteractions reads ThrowForce per throw.
 */
using UnityEngine;

public class CharacterSettings : ScriptableObject
{
    public float MovementSpeed;
    public float JumpHeight;
    public float JumpOffsetTime;
    public float UpStairSpeed;
    public float DownStairSpeed;
    public float ThrowForce;
}
