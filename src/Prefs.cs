/*
 * Wraps PlayerPrefs behind typed properties reached through one lazily created Instance. Every
 * getter reads PlayerPrefs anew and every setter hands the value straight to PlayerPrefs, so the
 * object caches nothing and sees any change made to the same key elsewhere. Realm values and
 * booleans are stored as ints and converted on each read and write.
 */
using UnityEngine;

/// <summary>
/// The player's settings and last choices, each kept in PlayerPrefs under its own name. Volumes go
/// from 0 to 50 and start full; booleans are stored as 0 or 1.
/// </summary>
public class Prefs
{
    private const int FullVolume = 50;

    private static Prefs _instance;

    /// <summary>
    /// Created on first access and kept after that; the class holds no state of its own beyond this
    /// reference, so every caller shares the same view of PlayerPrefs.
    /// </summary>
    public static Prefs Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Prefs();
            }
            return _instance;
        }
    }

    public bool KeyboardAsFirstPlayer
    {
        get { return GetBool("KeyboardAsFirstPlayer", false); }
        set { SetBool("KeyboardAsFirstPlayer", value); }
    }

    public string KeyboardKeybindings
    {
        get { return PlayerPrefs.GetString("KeyboardKeybindings", ""); }
        set { PlayerPrefs.SetString("KeyboardKeybindings", value); }
    }

    public int MasterVolume
    {
        get { return PlayerPrefs.GetInt("MasterVolume", FullVolume); }
        set { PlayerPrefs.SetInt("MasterVolume", value); }
    }

    public int MusicVolume
    {
        get { return PlayerPrefs.GetInt("MusicVolume", FullVolume); }
        set { PlayerPrefs.SetInt("MusicVolume", value); }
    }

    public int UiVolume
    {
        get { return PlayerPrefs.GetInt("UiVolume", FullVolume); }
        set { PlayerPrefs.SetInt("UiVolume", value); }
    }

    public int CraftingSoundsVolume
    {
        get { return PlayerPrefs.GetInt("CraftingSoundsVolume", FullVolume); }
        set { PlayerPrefs.SetInt("CraftingSoundsVolume", value); }
    }

    public int EnemySoundsVolume
    {
        get { return PlayerPrefs.GetInt("EnemySoundsVolume", FullVolume); }
        set { PlayerPrefs.SetInt("EnemySoundsVolume", value); }
    }

    /// <summary>
    /// Zero until a resolution has been chosen.
    /// </summary>
    public int ResolutionHeight
    {
        get { return PlayerPrefs.GetInt("ResolutionHeight", 0); }
        set { PlayerPrefs.SetInt("ResolutionHeight", value); }
    }

    public bool FirstTimePlaying
    {
        // This flag alone starts true, so a new install reads as a first play until something sets
        // it to false.
        get { return GetBool("FirstTimePlaying", true); }
        set { SetBool("FirstTimePlaying", value); }
    }

    public bool TutorialPlayed
    {
        get { return GetBool("TutorialPlayed", false); }
        set { SetBool("TutorialPlayed", value); }
    }

    public bool FirstTutorialSeen
    {
        get { return GetBool("FirstTutorialSeen", false); }
        set { SetBool("FirstTutorialSeen", value); }
    }

    public bool ShameAchievement
    {
        get { return GetBool("ShameAchievement", false); }
        set { SetBool("ShameAchievement", value); }
    }

    public Realm LastPlayedRealm
    {
        // The stored int is cast back to Realm as it is; a key never set reads as Noobland.
        get { return (Realm)PlayerPrefs.GetInt("LastPlayedRealm", (int)Realm.Noobland); }
        set { PlayerPrefs.SetInt("LastPlayedRealm", (int)value); }
    }

    public int LastPlayedLevel
    {
        get { return PlayerPrefs.GetInt("LastPlayedLevel", 0); }
        set { PlayerPrefs.SetInt("LastPlayedLevel", value); }
    }

    /// <summary>
    /// Kept under keys apart from LastPlayedRealm and LastPlayedLevel, so setting the hardcore pair
    /// leaves the normal pair unchanged, and the reverse.
    /// </summary>
    public Realm LastPlayedRealmHardcore
    {
        get { return (Realm)PlayerPrefs.GetInt("LastPlayedRealmHardcore", (int)Realm.Noobland); }
        set { PlayerPrefs.SetInt("LastPlayedRealmHardcore", (int)value); }
    }

    public int LastPlayedLevelHardcore
    {
        get { return PlayerPrefs.GetInt("LastPlayedLevelHardcore", 0); }
        set { PlayerPrefs.SetInt("LastPlayedLevelHardcore", value); }
    }

    private static bool GetBool(string key, bool defaultValue)
    {
        // Only a stored 1 reads as true. A key never set falls back to defaultValue as 1 or 0, and
        // any other stored number, such as 2, reads as false.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }

    private static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }
}
