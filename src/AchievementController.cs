using Steamworks;
using UnityEngine;

/// <summary>
/// Sits on the GameManager object and keeps the achievements and the statistics in Steam's user
/// stats. Nothing happens while Steam is not initialised.
/// </summary>
public class AchievementController : MonoBehaviour
{
    public void UnlockAchievement(AchievementConstants achievement)
    {
        if (!SteamManager.Initialized)
            return;

        SteamUserStats.SetAchievement(achievement.ToString());
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Adds the amount to the stat's stored value.
    /// </summary>
    public void StoreStat(string statName, int amount)
    {
        if (!SteamManager.Initialized)
            return;

        int value;
        SteamUserStats.GetStat(statName, out value);
        SteamUserStats.SetStat(statName, value + amount);
        SteamUserStats.StoreStats();
    }

    public bool CheckAchievement(string achievementName)
    {
        if (!SteamManager.Initialized)
            return false;

        bool achieved;
        SteamUserStats.GetAchievement(achievementName, out achieved);
        return achieved;
    }
}
