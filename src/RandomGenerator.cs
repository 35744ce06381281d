/*
 * The game's random draws in one place, over UnityEngine.Random. Range gives an int from min up to
 * but not including max. GetRandomItem and GetRandomWave(KrampusWave[]) draw by weight: an entry's
 * chance is its probability over the sum of all probabilities. A boss wave carries no weight, so
 * GetRandomWave(BossWave[]) draws each wave with the same chance. GetRandomObject picks an element
 * of a list and ListRange an index into it; WeightedIndex is the weighted draw, also used for Krampus's spells.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RandomGenerator
{
    public static int Range(int min, int max)
    {
        return Random.Range(min, max);
    }

    public static ItemToSpawn GetRandomItem(List<ItemToSpawn> items)
    {
        return items[WeightedIndex(items, item => item.Probability)];
    }

    public static KrampusWave GetRandomWave(KrampusWave[] waves)
    {
        return waves[WeightedIndex(waves, wave => wave.probability)];
    }

    public static BossWave GetRandomWave(BossWave[] waves)
    {
        return waves[Range(0, waves.Length)];
    }

    public static T GetRandomObject<T>(List<T> list)
    {
        return list[ListRange(list)];
    }

    public static int ListRange<T>(List<T> list)
    {
        return Range(0, list.Count);
    }

    /// <summary>
    /// Draws an index with a chance of its entry's weight over the sum of all weights.
    /// </summary>
    public static int WeightedIndex<T>(IList<T> entries, System.Func<T, int> weight)
    {
        int total = 0;
        foreach (var entry in entries)
            total += weight(entry);

        int roll = Range(0, total);
        for (int i = 0; i < entries.Count; i++)
        {
            roll -= weight(entries[i]);
            if (roll < 0)
                return i;
        }
        return entries.Count - 1;
    }
}
