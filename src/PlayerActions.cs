/*
 * Serializable record of per-player action counters, one int auto-property per action, all
 * starting at zero. PlayerStatistics raises each one by one per action.
 */
using UnityEngine;

[System.Serializable]
public class PlayerActions
{
    public PlayerActions()
    {

    }

    public int SpawnedOres { get; set; }

    public int SpawnedPowders { get; set; }

    public int SpawnedHoneycombs { get; set; }

    public int SpawnedTorches { get; set; }

    public int SpawnedWaterballoons { get; set; }

    public int SpawnedEggs { get; set; }

    public int MeltedOres { get; set; }

    /// <summary>
    /// Raised by PlayerStatistics.AddHoneyflask.
    /// </summary>
    public int MeltedHoneyCombs { get; set; }

    public int CraftedPowders { get; set; }

    public int CraftedCannonballs { get; set; }

    public int CraftedChickens { get; set; }

    /// <summary>
    /// Separate from MeltedHoneyCombs and raised by AddGrabbedHoneyFlasks.
    /// </summary>
    public int GrabbedHoneyFlasks { get; set; }

    /// <summary>
    /// Per-player count, separate from LevelStatistics.BraziersLit.
    /// </summary>
    public int BraziersLit { get; set; }

    public int BatteriesReplaced { get; set; }

    public int PowdersLoadedIntoCannon { get; set; }

    public int CannonballsLoadedIntoCannon { get; set; }

    public int HoneyflasksLoadedIntoCannon { get; set; }

    public int WaterballoonLoadedIntoCannon { get; set; }

    public int ChickensLoadedIntoCannon { get; set; }

    public int CannonsCleaned { get; set; }

    public int CannonballShot { get; set; }

    public int HoneyflasksShot { get; set; }

    public int WaterballoonsShot { get; set; }

    public int ChickensShot { get; set; }
}
