/*
 * Per-player statistics component. It stores one PlayerShot per shot in PlayerShots, sums their
 * kill counts with LINQ on demand, and sends each gameplay action to a counter in PlayerActions.
 * Both containers are created in Awake, so calling a method before Awake throws a
 * NullReferenceException. Each Add method raises exactly one counter by one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerStatistics : MonoBehaviour
{
    /// <summary>
    /// Private setter; assigned only in Awake, so a reference a caller takes afterwards stays
    /// current.
    /// </summary>
    public PlayerActions PlayerActions { get; private set; }
    public List<PlayerShot> PlayerShots { get; private set; }

    void Awake()
    {
        this.PlayerActions = new PlayerActions();
        this.PlayerShots = new List<PlayerShot>();
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Repeated ids are not checked, so two shots with the same id are both kept and both summed.
    /// The new shot is returned so later kills can be added to it, and the getters include those
    /// kills.
    /// </summary>
    public PlayerShot AddPlayerShot(int id, int meleeEnemies, int rangedEnemies, int miniBosses, int specialEnemies)
    {
        var playerShot = new PlayerShot(id, meleeEnemies, rangedEnemies, miniBosses, specialEnemies);

        this.PlayerShots.Add(playerShot);

        return playerShot;
    }

    public int GetMeleeEnemiesKilled()
    {
        // Sums over every stored shot; an empty list gives 0.
        return this.PlayerShots.Sum(p => p.MeleeEnemiesKilled);
    }

    public int GetRangedEnemiesKilled()
    {
        return this.PlayerShots.Sum(p => p.RangedEnemiesKilled);
    }

    public int GetMiniBossesKilled()
    {
        return this.PlayerShots.Sum(p => p.MiniBossesKilled);
    }

    public int GetSpecialEnemiesKilled()
    {
        return this.PlayerShots.Sum(p => p.SpecialEnemiesKilled);
    }

    public int GetAllEnemiesKilled()
    {
        // Equals the sum of the four per-kind getters, since each shot keeps its total in step
        // with its kinds.
        return this.PlayerShots.Sum(p => p.TotalEnemiesKilled);
    }

    public void AddSpawnedOre()
    {
        this.PlayerActions.SpawnedOres += 1;
    }

    public void AddSpawnedPowder()
    {
        this.PlayerActions.SpawnedPowders += 1;
    }

    public void AddSpawnedHoneycomb()
    {
        this.PlayerActions.SpawnedHoneycombs += 1;
    }

    public void AddSpawnedTorch()
    {
        this.PlayerActions.SpawnedTorches += 1;
    }

    public void AddSpawnedWaterBalloon()
    {
        this.PlayerActions.SpawnedWaterballoons += 1;
    }

    public void AddSpawnedEgg()
    {
        this.PlayerActions.SpawnedEggs += 1;
    }

    public void AddMeltedOre()
    {
        this.PlayerActions.MeltedOres += 1;
    }

    public void AddCraftedCannonball()
    {
        this.PlayerActions.CraftedCannonballs += 1;
    }

    public void AddCraftedPowder()
    {
        this.PlayerActions.CraftedPowders += 1;
    }

    /// <summary>
    /// Raises MeltedHoneyCombs, not GrabbedHoneyFlasks; AddGrabbedHoneyFlasks raises the latter.
    /// </summary>
    public void AddHoneyflask()
    {
        this.PlayerActions.MeltedHoneyCombs += 1;
    }

    /// <summary>
    /// Raises CraftedChickens.
    /// </summary>
    public void AddChicken()
    {
        this.PlayerActions.CraftedChickens += 1;
    }

    /// <summary>
    /// Putting a torch into a brazier is recorded as BraziersLit.
    /// </summary>
    public void AddTorchToBrazier()
    {
        this.PlayerActions.BraziersLit += 1;
    }

    public void AddLoadCannonWithPowder()
    {
        this.PlayerActions.PowdersLoadedIntoCannon += 1;
    }

    public void AddLoadCannonWithCannonball()
    {
        this.PlayerActions.CannonballsLoadedIntoCannon += 1;
    }

    public void AddLoadCannonWithHoneyflask()
    {
        this.PlayerActions.HoneyflasksLoadedIntoCannon += 1;
    }
    public void AddLoadCannonWithWaterballoon()
    {
        this.PlayerActions.WaterballoonLoadedIntoCannon += 1;
    }

    public void AddLoadCannonWithChicken()
    {
        this.PlayerActions.ChickensLoadedIntoCannon += 1;
    }

    public void AddCannonCleaned()
    {
        this.PlayerActions.CannonsCleaned += 1;
    }

    public void AddHoneyflaskShot()
    {
        this.PlayerActions.HoneyflasksShot += 1;
    }

    public void AddCannonballShot()
    {
        // Raises the singular-named CannonballShot counter.
        this.PlayerActions.CannonballShot += 1;
    }

    public void AddWaterballoonShot()
    {
        this.PlayerActions.WaterballoonsShot += 1;
    }

    public void AddChickenShot()
    {
        this.PlayerActions.ChickensShot += 1;
    }

    public void AddBatteryReplaced()
    {
        this.PlayerActions.BatteriesReplaced += 1;
    }

    public void AddGrabbedHoneyFlasks()
    {
        this.PlayerActions.GrabbedHoneyFlasks += 1;
    }
}
