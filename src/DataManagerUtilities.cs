/*
 * Shortcuts that unlock or lock whole realms on a DataManager. Each one reloads the level data and
 * then hands the work to DataManager's realm methods. The reload comes first because those methods
 * read and change whatever arrays are in memory, and each realm step saves its result to disk.
 */
using UnityEngine;

public static class DataManagerUtilities
{
    /// <summary>
    /// Runs the realms in chain order, so each realm's unlock also opens the first level of the
    /// next realm before that realm is processed.
    /// </summary>
    public static void UnlockAllLevels(DataManager data)
    {
        UnlockNooblandLevels(data);
        UnlockTrollmeriaLevels(data);
        UnlockPunsylvaniaLevels(data);
    }

    public static void UnlockAllLevelsHardcore(DataManager data)
    {
        UnlockNooblandLevelsHardcore(data);
        UnlockTrollmeriaLevelsHardcore(data);
        UnlockPunsylvaniaLevelsHardcore(data);
    }

    public static void UnlockNooblandLevels(DataManager data)
    {
        data.LoadLevelsData();
        data.UnlockAllRealmLevels(Realm.Noobland, GameMode.Normal);
    }

    public static void UnlockNooblandLevelsHardcore(DataManager data)
    {
        data.LoadLevelsData();
        data.UnlockAllRealmLevels(Realm.Noobland, GameMode.Hardcore);
    }

    public static void UnlockTrollmeriaLevels(DataManager data)
    {
        data.LoadLevelsData();
        data.UnlockAllRealmLevels(Realm.Trollmeria, GameMode.Normal);
    }

    public static void UnlockTrollmeriaLevelsHardcore(DataManager data)
    {
        data.LoadLevelsData();
        data.UnlockAllRealmLevels(Realm.Trollmeria, GameMode.Hardcore);
    }

    public static void UnlockPunsylvaniaLevels(DataManager data)
    {
        data.LoadLevelsData();
        data.UnlockAllRealmLevels(Realm.Punsylvania, GameMode.Normal);
    }

    /// <summary>
    /// Unlocks Punsylvania in Normal mode, except the level with id 11 and its branches.
    /// </summary>
    public static void UnlockAllExceptBear(DataManager data)
    {
        data.LoadLevelsData();
        data.UnlockAllRealmLevelsExceptBoss(Realm.Punsylvania, GameMode.Normal);
    }

    public static void UnlockPunsylvaniaLevelsHardcore(DataManager data)
    {
        data.LoadLevelsData();
        data.UnlockAllRealmLevels(Realm.Punsylvania, GameMode.Hardcore);
    }

    /// <summary>
    /// Locking Trollmeria or Punsylvania also marks the previous realm's index-11 level incomplete
    /// and saves it, so those steps rewrite Noobland and Trollmeria as well.
    /// </summary>
    public static void LockAllLevels(DataManager data)
    {
        LockNooblandLevels(data);
        LockTrollmeriaLevels(data);
        LockPunsylvaniaLevels(data);
    }

    public static void LockNooblandLevels(DataManager data)
    {
        data.LoadLevelsData();
        data.LockAllRealmLevels(Realm.Noobland, GameMode.Normal);
    }

    public static void LockTrollmeriaLevels(DataManager data)
    {
        data.LoadLevelsData();
        data.LockAllRealmLevels(Realm.Trollmeria, GameMode.Normal);
    }

    public static void LockPunsylvaniaLevels(DataManager data)
    {
        data.LoadLevelsData();
        data.LockAllRealmLevels(Realm.Punsylvania, GameMode.Normal);
    }
}
