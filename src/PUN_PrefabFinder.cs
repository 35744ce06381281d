/*
 * Maps item and enemy ids to Resources path strings for PhotonNetwork.Instantiate. For paths that
 * vary by realm, it derives the realm folder from the scene name. Ids without a case return an
 * empty string.
 */
using System;
using UnityEngine;

public static class PUN_PrefabFinder
{
    /// <summary>
    /// Folder prefixes; FindPrefab joins the first two with a realm name from ReturnRealmPath.
    /// </summary>
    private const string PATH_ITEMS = "Prefabs/Items/";
    private const string PATH_AMMOS = "Prefabs/Ammos/";
    private const string PATH_ENEMIES_NOOBLAND = "Prefabs/Enemies/Noobland/";
    private const string PATH_ENEMIES_TROLLMERIA = "Prefabs/Enemies/Trollmeria/";
    private const string PATH_ENEMIES_PUNSYLVANIA = "Prefabs/Enemies/Punsylvania/";
    
    /// <summary>
    /// Tests the substrings in the order NB, TR, PN and returns the first match's realm, so a name
    /// holding both NB and TR yields Noobland. With no match it returns an empty string.
    /// </summary>
    public static string ReturnRealmPath(string sceneName)
    {
        if (sceneName.Contains("NB"))
        {
            return "Noobland";
        }

        if (sceneName.Contains("TR"))
        {
            return "Trollmeria";
        }

        if (sceneName.Contains("PN"))
        {
            return "Punsylvania";
        }

        return string.Empty;
    }

    /// <summary>
    /// Only Ore and CannonBall use sceneName. For example, a scene name containing TR gives
    /// Prefabs/Items/Trollmeria/Ore and Prefabs/Ammos/Trollmeria/PFAB_CannonBallBullet_01.
    /// </summary>
    public static string FindPrefab(ItemID id, string sceneName)
    {
        switch (id)
        {
            //Noobland
            case ItemID.RawBlackPowder:
                return "Prefabs/Items/Noobland/BlackPowder";

            // BlackPowder and MeltedOre return only the items folder. ItemSpawner looks up
            // RawBlackPowder and Ore instead and upgrades the result.
            case ItemID.BlackPowder: 
                return PATH_ITEMS; 

            case ItemID.Ore: 
                return PATH_ITEMS + ReturnRealmPath(sceneName) + "/Ore";

            case ItemID.MeltedOre: 
                return PATH_ITEMS; 

            case ItemID.Honeycomb:
                return "Prefabs/Items/Noobland/HoneyComb";

            //Trollmeria
            case ItemID.Torch:
                return "Prefabs/Items/Trollmeria/Torch";

            case ItemID.WaterBalloon:
                return "Prefabs/Items/Trollmeria/WaterBalloon";

            //Punsylvania
            case ItemID.Egg:
                return "Prefabs/Items/Punsylvania/Egg";

            //Balas
            case ItemID.CannonBall:
                return PATH_AMMOS + ReturnRealmPath(sceneName) + "/PFAB_CannonBallBullet_01";

            case ItemID.Honeyflask:
                return "Prefabs/Ammos/Noobland/PFAB_HoneyFlaskBullet_01";

            // IceBullet and Chicken resolve to prefabs under the ammo folders rather than the
            // items folders.
            case ItemID.IceBullet:
                return "Prefabs/Ammos/Trollmeria/PFAB_WaterBalloonBullet_01";

            case ItemID.Chicken:
                return "Prefabs/Ammos/Punsylvania/PFAB_ChickenBullet";
        }

        return string.Empty;        
    }

    /// <summary>
    /// Takes no scene name: each enemy id maps to one fixed path under its realm's enemy folder,
    /// and unlisted ids return an empty string.
    /// </summary>
    public static string FindEnemy(EnemyID id)
    {
        switch (id)
        {
            //Noobland
            case EnemyID.Swordsman:
                return "Prefabs/Enemies/Noobland/Swordsman/PFAB_Swordsman_01";

            case EnemyID.Archer:
                return "Prefabs/Enemies/Noobland/Archer/PFAB_Archer_01";

            case EnemyID.Ogre:
                return "Prefabs/Enemies/Noobland/Ogre/PFAB_Ogre";

            case EnemyID.Bannerman:
                return "Prefabs/Enemies/Noobland/Bannerman/PFAB_Bannerman_01";

            case EnemyID.Turkey:
                return "Prefabs/Enemies/Noobland/Trojan Turkey/PFAB_TrojanTurkey_01";

            //Trollmeria
            case EnemyID.Eskimo:
                return "Prefabs/Enemies/Trollmeria/Eskimo/PFAB_Eskimo_01";

            case EnemyID.Whalehunter:
                return "Prefabs/Enemies/Trollmeria/Whale Hunter/PFAB_WhaleHunter_01";

            case EnemyID.Troll:
                return "Prefabs/Enemies/Trollmeria/Troll/PFAB_SnowTroll_01";

            case EnemyID.Icewitch:
                return "Prefabs/Enemies/Trollmeria/Ice Witch/PFAB_IceWitch_01";

            case EnemyID.Krampus:
                return "Prefabs/Enemies/Trollmeria/Krampus/PFAB_Krampus";
            //Punsylvania
            case EnemyID.Zombie:
                return "Prefabs/Enemies/Punsylvania/Zombie/PFAB_Zombie";

            case EnemyID.Skeleton:
                return "Prefabs/Enemies/Punsylvania/Skeleton/PFAB_Skeleton";

            case EnemyID.Werewolf:
                return "Prefabs/Enemies/Punsylvania/Werewolf/PFAB_Werewolf";

            case EnemyID.MadDoctor:
                return "Prefabs/Enemies/Punsylvania/MadScientist/PFAB_MadScientist";
        }

        return string.Empty;
    }
}
