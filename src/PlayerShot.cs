/*
 * Records how many enemies of each kind a single shot killed under an Id, and keeps
 * TotalEnemiesKilled equal to the sum of the four kind counts.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerShot
{
    /// <summary>
    /// Private setters mean values change only through the constructor and the Add methods.
    /// </summary>
    public int Id { get; private set; }
    public int MeleeEnemiesKilled { get; private set; }
    public int RangedEnemiesKilled { get; private set; }
    public int MiniBossesKilled { get; private set; }
    public int SpecialEnemiesKilled { get; private set; }
    public int TotalEnemiesKilled { get; private set; }

    public PlayerShot(int id, int meleeEnemies, int rangedEnemies, int miniBosses, int specialEnemies)
    {
        this.Id = id;
        this.MeleeEnemiesKilled = meleeEnemies;
        this.RangedEnemiesKilled = rangedEnemies;
        this.MiniBossesKilled = miniBosses;
        this.SpecialEnemiesKilled = specialEnemies;
        // The total is computed once here: 2 melee, 1 ranged, 0 mini bosses and 1 special give 4.
        // Each Add method then raises its kind and the total together, so the sum stays in step.
        this.TotalEnemiesKilled = meleeEnemies + rangedEnemies + miniBosses + specialEnemies;
    }

    public void AddMeleeEnemyKilled()
    {
        this.MeleeEnemiesKilled += 1;
        this.TotalEnemiesKilled += 1;
    }

    public void AddRangedEnemyKilled()
    {
        this.RangedEnemiesKilled += 1;
        this.TotalEnemiesKilled += 1;
    }

    public void AddMiniBossKilled()
    {
        this.MiniBossesKilled += 1;
        this.TotalEnemiesKilled += 1;
    }

    public void AddSpecialEnemyKilled()
    {
        this.SpecialEnemiesKilled += 1;
        this.TotalEnemiesKilled += 1;
    }
}
