/*
 * One wave the Punsylvania boss can call: how many ranged, melee, mini-boss and specialist enemies
 * it brings. ZombieBearSpawn holds arrays of them per difficulty and player count, set in the
 * Inspector, and reads the four counts in that order.
 */
using UnityEngine;

[System.Serializable]
public class BossWave
{
    [Range(0, 5)]
    public int rangedEnemies;
    [Range(0, 5)]
    public int meleeEnemies;
    [Range(0, 5)]
    public int miniBosses;
    [Range(0, 5)]
    public int specialists;
}
