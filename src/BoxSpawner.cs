/*
 * Pairs an item ID with an integer spawn weight, and holds a serializable set of integer settings:
 * a spawn interval plus one probability per item kind, grouped by realm under inspector headers.
 */
using ExitGames.Client.Photon;
using System;
using UnityEngine;

public struct ItemToSpawn
{
    public ItemID ItemId;
    /// <summary>
    /// Readonly, so the weight can only be set through the constructor, while ItemId stays
    /// writable.
    /// </summary>
    public readonly int Probability;

    public ItemToSpawn(ItemID itemId, int probability)
    {
        ItemId = itemId;
        Probability = probability;
    }
}

/// <summary>
/// Serializable so Unity can show and save these plain int fields in the inspector of whatever
/// component holds it.
/// </summary>
[Serializable]
public class ItensProbability
{
    #region public members

    [Header("Interval between spawns")]
    public int timer;

    [Header("Powder probabilities")]
    public int rawPowderProbability;

    public int blackPowderProbability;

    [Header("Ore / Cannonball probabilities")]
    public int oreProbability;

    public int meltedOreProbability;

    public int cannonballProbability;

    [Header("Noobland: honey probabilities")]
    public int honeycombProbability;

    public int honeyflaskProbability;

    [Header("Trollmeria: Water ballon and torch probability")]
    public int torchProbability;

    public int waterBalloonProbability;
    
    [Header("Punsylvania: Egg and chicken probabilities")]
    
    public int eggProbability;
    
    public int chickenProbability;
    #endregion
}
