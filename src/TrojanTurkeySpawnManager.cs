/*
 * Picks one preconfigured wave at random for a difficulty level and returns its enemy counts.
 * Difficulty 0, 1 and 2 draw from easyWaves, normalWaves and hardWaves; any other value returns
 * null.
 */
using UnityEngine;

public class TrojanTurkeySpawnManager : MonoBehaviour
{
    public Wave[] easyWaves;
    public Wave[] normalWaves;
    public Wave[] hardWaves;

    /// <summary>
    /// The four counts always come back in this order: basicRanged, basicMelee, miniBoss, special.
    /// Integer Random.Range excludes its upper bound, so every index is in range, but the chosen
    /// array must hold at least one wave.
    /// </summary>
    public int[] GetWave(int difficulty)
    {
        if (difficulty == 0) // Fácil
        {
            int randomWave = Random.Range(0, easyWaves.Length);

            int[] waveValues = { easyWaves[randomWave].basicRanged, easyWaves[randomWave].basicMelee, easyWaves[randomWave].miniBoss, easyWaves[randomWave].special };

            return waveValues;
        }
        else if (difficulty == 1) // Normal
        {
            int randomWave = Random.Range(0, normalWaves.Length);

            int[] waveValues = { normalWaves[randomWave].basicRanged, normalWaves[randomWave].basicMelee, normalWaves[randomWave].miniBoss, normalWaves[randomWave].special };

            return waveValues;
        }
        else if (difficulty == 2) // Difícil
        {
            int randomWave = Random.Range(0, hardWaves.Length);

            int[] waveValues = { hardWaves[randomWave].basicRanged, hardWaves[randomWave].basicMelee, hardWaves[randomWave].miniBoss, hardWaves[randomWave].special };

            return waveValues;
        }
        else return null;
    }
}
/// <summary>
/// Serializable so waves can be filled in the Inspector, where the Range attributes hold each count
/// between 0 and 20.
/// </summary>
[System.Serializable]
public class Wave
{
    [RangeAttribute(0, 20)]
    public int basicRanged;
    [RangeAttribute(0, 20)]
    public int basicMelee;
    [RangeAttribute(0, 20)]
    public int miniBoss;
    [RangeAttribute(0, 20)]
    public int special;
}
