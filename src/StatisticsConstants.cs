/*
 * Holds resource path pieces for the statistics screen icons: a root folder, icons for items made,
 * loaded and fired, and per-realm enemy and event icons. ICONS_PATH ends in a slash and no other
 * value starts with one, so a full path reads ICONS_PATH plus a constant, e.g.
 * UI/Statistics/UI_Icon_Ore. Values must match asset names exactly. Renaming a constant is
 * harmless, but changing its text moves the lookup.
 */
using UnityEngine;

public static class StatisticsConstants{

    public const string ICONS_PATH = "UI/Statistics/";
    /// <summary>
    /// Same text as the localization class's unavailable name, but under this root it resolves to
    /// UI/Statistics/temp_UI_Icon_Unavaiable.
    /// </summary>
    public const string UNAVAIABLE_PATH = "temp_UI_Icon_Unavaiable";

    //ITEMS USED
    public const string ORE_PATH = "UI_Icon_Ore";
    /// <summary>
    /// Items come in chains from raw to loaded form, one icon per stage; ore has an extra melted
    /// stage before the cannonball.
    /// </summary>
    public const string MELTED_ORE_PATH = "UI_Icon_MeltedOre";
    public const string CANNONBALL_PATH = "UI_Icon_Cannonball";
    public const string LOADED_CANNONBALL_PATH = "UI_Icon_LoadCannonBall";

    public const string RAWPOWDER_PATH = "UI_Icon_RawPowder";
    public const string BLACKPOWDER_PATH = "UI_Icon_BlackPowder";
    public const string LOADEDPOWDER_PATH = "UI_Icon_LoadBlackPowder";

    public const string HONEYCOMB_PATH = "UI_Icon_HoneyComb";
    public const string HONEYFLASK_PATH = "UI_Icon_HoneyFlask";
    public const string LOADEDFLASK_PATH = "UI_Icon_LoadHoneyFlask";

    /// <summary>
    /// Counts of fired items; the water balloon and chicken shot icons sit in their realm groups
    /// below.
    /// </summary>
    public const string CANNONBALLS_SHOT_PATH = "UI_Icon_CannonballShot";
    public const string HONEYFLASKS_SHOT_PATH = "UI_Icon_HoneyShot";

    public const string CANNONS_CLEANED_PATH = "UI_Icon_ClearCannon";

	// NOOBLAND
	public const string NOOBLAND_MELEE_ENEMIES_PATH = "Enemies/Noobland/UI_Icon_Noobland_Melee";
	/// <summary>
	/// Enemy icons carry a subfolder named like the Realm value, e.g.
	/// UI/Statistics/Enemies/Noobland/UI_Icon_Noobland_Ranged.
	/// </summary>
	public const string NOOBLAND_RANGED_ENEMIES_PATH = "Enemies/Noobland/UI_Icon_Noobland_Ranged";
	public const string NOOBLAND_MINIBOSSES_PATH = "Enemies/Noobland/UI_Icon_Noobland_Miniboss";
    public const string NOOBLAND_SPECIAL_ENEMIES_PATH = "Enemies/Noobland/UI_Icon_Bannerman";
    public const string NOOBLAND_SPECIAL_ENEMIES_BUFFED_PATH = "Enemies/Noobland/UI_Icon_Noobland_BuffedAtk";
    public const string NOOBLAND_SPECIAL_BUFF_PATH = "Enemies/Noobland/UI_Icon_Noobland_Buff";

    /// <summary>
    /// Unlike the enemy icons, these have no Enemies/ prefix and resolve directly under ICONS_PATH.
    /// </summary>
    public const string TURKEY_SPAWNED_ENEMIES = "UI_Turkey_Enemies_Spawned";
	public const string TURKEY_STUNNED = "UI_Turkey_Stunned";
    public const string TURKEY_DODGE = "UI_Turkey_Dodge";

    //TROLLMERIA
    public const string TROLLMERIA_MELEE_ENEMIES_PATH = "Enemies/Trollmeria/UI_Icon_Eskimo";
    public const string TROLLMERIA_RANGED_ENEMIES_PATH = "Enemies/Trollmeria/UI_Icon_Whalehunter";
    public const string TROLLMERIA_MINIBOSSES_PATH = "Enemies/Trollmeria/UI_Icon_Troll";
    public const string TROLLMERIA_SPECIAL_ENEMIES_PATH = "Enemies/Trollmeria/UI_Icon_IceWitch";

    /// <summary>
    /// This realm's ammunition has no raw stage here: only the item, its loaded form and its shot
    /// count.
    /// </summary>
    public const string WATERBALLOON_PATH = "UI_Icon_WaterBalloon";
	public const string LOADEDWATERBALLOON_PATH = "UI_Icon_LoadWaterBallon";
    public const string WATERBALLONS_SHOT_PATH = "UI_Icon_CannonWaterballon_shot";

    public const string TORCHES_PATH = "UI_Icon_Torch";
    public const string BRAZIERSUNLIT_PATH = "UI_Icon_Brazier_UnLit";
    public const string BRAZIERSUNLIT_WITCH_PATH = "UI_Icon_Brazier_Unlit_Witch";

    public const string KRAMPUS_CANNONS_ROTATED = "UI_Krampus_Cannons_Rotated";
    public const string KRAMPUS_BRAZIERS_EXTINGUISHED = "UI_Krampus_Braziers_Extinguished";
    public const string KRAMPUS_PLAYERS_SWAPPED = "UI_Krampus_Players_Swapped";
    public const string KRAMPUS_ITEMS_DOWNGRADED = "UI_Krampus_Items_Downgraded";

    //PUNSYLVANIA
    public const string PUNSYLVANIA_MELEE_ENEMIES_PATH = "Enemies/Punsylvania/UI_Icon_Zombie";
    public const string PUNSYLVANIA_RANGED_ENEMIES_PATH = "Enemies/Punsylvania/UI_Icon_Skeleton";
    public const string PUNSYLVANIA_MINIBOSSES_PATH = "Enemies/Punsylvania/UI_Icon_Werewolf";
    public const string PUNSYLVANIA_SPECIAL_ENEMIES_PATH = "Enemies/Punsylvania/UI_Icon_MadScientist";

    public const string CHICKENS_SHOT_PATH = "UI_Icon_CannonChicken_shot";
    public const string CHICKEN_PATH = "UI_Icon_Chicken";
    public const string LOADEDCHICKEN_PATH = "UI_Icon_LoadedChicken";

    /// <summary>
    /// The _MS icon is distinct from the plain one; both sit directly under ICONS_PATH.
    /// </summary>
    public const string GRAVERYARDSPAWN = "UI_Icon_Graveyard_Spawned";
    public const string GRAVERYARDSPAWN_MS = "UI_Icon_Graveyard_Spawned_MS";

    public const string BEAR_DAMAGE = "UI_Bear_Damage";
    public const string BEAR_ENEMIES_SPAWNED_HIT = "UI_Bear_Enemies_Spawned_Hit";
    public const string BEAR_ENEMIES_SPAWNED_ROAR = "UI_Bear_Enemies_Spawned_Roar";
}
