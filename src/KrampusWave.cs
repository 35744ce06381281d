/*
 * Inspector settings for one wave: a 1–100 probability and enemy counts of 0–5 per type.
 */
using UnityEngine;

[System.Serializable]
public class KrampusWave
{
  [Range(1, 100)]
  public int probability;
  [Range(0, 5)]
  public int basicRanged;
  [Range(0, 5)]
  public int basicMelee;
  [Range(0, 5)]
  public int miniBoss;
  [Range(0, 5)]
  public int special;
}
