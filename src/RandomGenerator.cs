/*
 * The game's random draws in one place, over UnityEngine.Random. Range gives an int from min up to
 * but not including max. GetRandomItem and GetRandomWave(KrampusWave[]) draw by weight: an entry's
 * chance is its probability over the sum of all probabilities. A boss wave carries no weight, so
 * GetRandomWave(BossWave[]) draws each wave with the same chance. GetRandomObject picks an element
 * of a list and ListRange an index into it.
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
        int total = 0;
        foreach (var item in items)
            total += item.Probability;

        int roll = Range(0, total);
        foreach (var item in items)
        {
            if (roll < item.Probability)
                return item;
            roll -= item.Probability;
        }
        return items[items.Count - 1];
    }

    public static KrampusWave GetRandomWave(KrampusWave[] waves)
    {
        int total = 0;
        foreach (var wave in waves)
            total += wave.probability;

        int roll = Range(0, total);
        foreach (var wave in waves)
        {
            if (roll < wave.probability)
                return wave;
            roll -= wave.probability;
        }
        return waves[waves.Length - 1];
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
}
