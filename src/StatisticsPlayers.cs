/*
 * Builds the end-of-level statistics screen. Start gathers each player's PlayerStatistics and
 * PlayerActions from GameManager.Instance.players, finds the scene's LevelStatistics and
 * StatisticsSceneDetails, and replaces the localization keys in the Support fields with their
 * text. It then runs the artillery, crafting, enemy, special and kill passes in that order. The
 * first four passes add one UI row per value through SpawnData into the matching tab container.
 * The crafting and kill totals are also sent to the AchievementController. Every per-player value
 * is summed over four fixed slots, with GetActions and GetStatistics filling slots beyond the real
 * player count, and CurrentRealm and the scene-detail flags decide which rows appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Start must run before any Get…Statistics call, since those read SceneDetails, CurrentRealm,
/// AchievControl and the localized support text that Start sets.
/// </summary>
public class StatisticsPlayers : MonoBehaviour
{
	/// <summary>
	/// Parent transforms for the rows SpawnData creates; each AnalyticsTab value maps to exactly
	/// one of these four containers.
	/// </summary>
	public GameObject ArtilleryContainer;

	public GameObject CraftingContainer;

	public GameObject EnemiesContainer;

	public GameObject SpecialContainer;

	/// <summary>
	/// Row prefab instantiated once per value; SpawnData expects a StatisticsDataContainer on it or
	/// a child, with image, number text and support text components.
	/// </summary>
	public GameObject DataContainerPrefab;

	/// <summary>
	/// Reassigned in Start from the scene, so any Inspector value is replaced; its Has* flags
	/// decide which rows are built.
	/// </summary>
	public StatisticsSceneDetails SceneDetails;

	/// <summary>
	/// Set in Start from SceneHelper; realms outside the three handled cases get no realm-specific
	/// rows and no kill stats stored.
	/// </summary>
	public Realm CurrentRealm;

	/// <summary>
	/// Reassigned in Start to the component on GameManager.Instance.
	/// </summary>
	public AchievementController AchievControl;

	/// <summary>
	/// Prefix for every icon path below; SpawnData joins it with an icon path to form a Resources
	/// path, e.g. UI/Statistics/UI_Icon_Cannonball.
	/// </summary>
	private string _basePath = "UI/Statistics/";

	private string _cannonballsShot = "UI_Icon_CannonballShot";

	private string _orePath = "UI_Icon_Ore";

	private string _craftedPowder = "UI_Icon_BlackPowder";

	private string _craftedCannonball = "UI_Icon_Cannonball";

	private string _craftedHoney = "UI_Icon_HoneyFlask";

	private string _honeyFlasksShot = "UI_Icon_HoneyShot";

	/// <summary>
	/// Enemy icons sit in per-realm subfolders under the base path.
	/// </summary>
	private string _nooblandMelee = "Enemies/Noobland/UI_Icon_Noobland_Melee";

	private string _nooblandRanged = "Enemies/Noobland/UI_Icon_Noobland_Ranged";

	private string _nooblandSpecialist = "Enemies/Noobland/UI_Icon_Bannerman";

	private string _nooblandMiniboss = "Enemies/Noobland/UI_Icon_Noobland_Miniboss";

	private string _nooblandEnemiesBuffed = "Enemies/Noobland/UI_Icon_Noobland_BuffedAtk";

	private string _nooblandBuff = "Enemies/Noobland/UI_Icon_Noobland_Buff";

	private string _turkeySpawnedEnemies = "UI_Turkey_Enemies_Spawned";

	private string _turkeyStunned = "UI_Turkey_Stunned";

	private string _turkeyDodge = "UI_Turkey_Dodge";

	private string _craftedWaterBallon = "UI_Icon_WaterBalloon";

	private string _waterBallonsShot = "UI_Icon_CannonWaterballon_shot";

	private string _trollmeriaMelee = "Enemies/Trollmeria/UI_Icon_Eskimo";

	private string _trollmeriaRanged = "Enemies/Trollmeria/UI_Icon_Whalehunter";

	private string _trollmeriaSpecialist = "Enemies/Trollmeria/UI_Icon_IceWitch";

	private string _trollmeriaMiniboss = "Enemies/Trollmeria/UI_Icon_Troll";

	private string _braziersUnLit = "UI_Icon_Brazier_UnLit";

	private string _braziersUnLitByWitch = "UI_Icon_Brazier_Unlit_Witch";

	private string _krampusCannonsRotated = "UI_Krampus_Cannons_Rotated";

	private string _krampusBraziersExntigushed = "UI_Krampus_Braziers_Extinguished";

	private string _krampusPlayersSwitched = "UI_Krampus_Players_Swapped";

	private string _krampusItemsDowngraded = "UI_Krampus_Items_Downgraded";

	private string _chickenShot = "UI_Icon_CannonChicken_shot";

	private string _craftedChicken = "UI_Icon_Chicken";

	private string _punsylvaniaMelee = "Enemies/Punsylvania/UI_Icon_Zombie";

	private string _punsylvaniaRanged = "Enemies/Punsylvania/UI_Icon_Skeleton";

	private string _punsylvaniaMiniboss = "Enemies/Punsylvania/UI_Icon_Werewolf";

	private string _punsylvaniaSpecialist = "Enemies/Punsylvania/UI_Icon_MadScientist";

	private string _graveyardsSpawn = "UI_Icon_Graveyard_Spawned";

	private string _madScientistGraveyardSpawn = "UI_Icon_Graveyard_Spawned_MS";

	private string _bearDamage = "UI_Bear_Damage";

	private string _bearEnemiesHit = "UI_Bear_Enemies_Spawned_Hit";

	private string _bearEnemiesRoar = "UI_Bear_Enemies_Spawned_Roar";

	/// <summary>
	/// Each Support field starts as a localization key and is overwritten in Start with the text
	/// LocalizationText.GetText returns, so the lookup must happen once and before any row is
	/// spawned.
	/// </summary>
	private string SupportTextDamage = "lblSupportTextDamage";

	private string SupportTextCraft = "lblSupportTextCraft";

	private string SupportTextShot = "lblSupportTextShot";

	private string SupportNBSpecialist01 = "lblSupportNBSpecialist01";

	private string SupportNBSpecialist02 = "lblSupportNBSpecialist02";

	private string SupportNBTurkey01 = "lblSupportNBTurkey01";

	private string SupportNBTurkey02 = "lblSupportNBTurkey02";

	private string SupportNBTurkey03 = "lblSupportNBTurkey03";

	private string SupportTRMechanict01 = "lblSupportTRMechanict01";

	private string SupportTRSpecialist01 = "lblSupportTRSpecialist01";

	private string SupportTRKrampus01 = "lblSupportTRKrampus01";

	private string SupportTRKrampus02 = "lblSupportTRKrampus02";

	private string SupportTRKrampus03 = "lblSupportTRKrampus03";

	private string SupportTRKrampus04 = "lblSupportTRKrampus04";

	private string SupportPSMechanict01 = "lblSupportPSMechanict01";

	private string SupportPSSpecialist01 = "lblSupportPSSpecialist01";

	private string SupportPSBear01 = "lblSupportPSBear01";

	private string SupportPSBear02 = "lblSupportPSBear02";

	private void Start()
	{
		AchievControl = GameManager.Instance.GetComponent<AchievementController>();
		// Both lists follow the order of GameManager.Instance.players, so slot 0 in every pass is
		// the first player in that list.
		List<PlayerStatistics> playerStatistics = (from p in GameManager.Instance.players
			select p.GetComponent<PlayerStatistics>()).ToList();
		List<PlayerActions> playerActions = (from p in GameManager.Instance.players
			select p.GetComponent<PlayerStatistics>().PlayerActions).ToList();
		// LevelStatistics holds the level-wide counters that the enemy and special passes read.
		LevelStatistics levelStatistics = UnityEngine.Object.FindObjectOfType<LevelStatistics>();
		CurrentRealm = SceneHelper.GetCurrentRealm();
		SceneDetails = UnityEngine.Object.FindObjectOfType<StatisticsSceneDetails>();
		// Keys are swapped for localized text before the passes below, which hand these fields
		// straight to SpawnData.
		SupportTextDamage = LocalizationText.GetText(SupportTextDamage);
		SupportTextCraft = LocalizationText.GetText(SupportTextCraft);
		SupportTextShot = LocalizationText.GetText(SupportTextShot);
		SupportNBSpecialist01 = LocalizationText.GetText(SupportNBSpecialist01);
		SupportNBSpecialist02 = LocalizationText.GetText(SupportNBSpecialist02);
		SupportNBTurkey01 = LocalizationText.GetText(SupportNBTurkey01);
		SupportNBTurkey02 = LocalizationText.GetText(SupportNBTurkey02);
		SupportNBTurkey03 = LocalizationText.GetText(SupportNBTurkey03);
		SupportTRMechanict01 = LocalizationText.GetText(SupportTRMechanict01);
		SupportTRSpecialist01 = LocalizationText.GetText(SupportTRSpecialist01);
		SupportTRKrampus01 = LocalizationText.GetText(SupportTRKrampus01);
		SupportTRKrampus02 = LocalizationText.GetText(SupportTRKrampus02);
		SupportTRKrampus03 = LocalizationText.GetText(SupportTRKrampus03);
		SupportTRKrampus04 = LocalizationText.GetText(SupportTRKrampus04);
		SupportPSMechanict01 = LocalizationText.GetText(SupportPSMechanict01);
		SupportPSSpecialist01 = LocalizationText.GetText(SupportPSSpecialist01);
		SupportPSBear01 = LocalizationText.GetText(SupportPSBear01);
		SupportPSBear02 = LocalizationText.GetText(SupportPSBear02);
		// Each pass except the last spawns rows into its own tab; GetKillsStatistics only logs
		// totals and stores achievement stats.
		GetArtilleryStatistics(playerStatistics);
		GetCraftingStatistics(playerActions);
		GetEnemyStatistics(levelStatistics);
		GetSpecialStatistics(levelStatistics);
		GetKillsStatistics(playerStatistics);
		// Runs after every crafting and kill stat has been stored with the AchievementController.
		UnityEngine.Object.FindObjectOfType<UIManager>().CheckLateCharacterUnlock();
	}

	private void Update()
	{
	}

	/// <summary>
	/// Returns the actions for slot index, or a new PlayerActions when fewer players exist, so the
	/// four-slot sums always have four operands; with two players, slots 2 and 3 are fresh objects.
	/// </summary>
	public PlayerActions GetActions(int index, List<PlayerActions> playerActions)
	{
		return (index < playerActions.Count) ? playerActions[index] : new PlayerActions();
	}

	/// <summary>
	/// Adds crafting rows for black powder and cannonballs in every realm. When the scene has a
	/// special bullet, it also adds the realm's special ammunition, and it stores each total as an
	/// achievement stat.
	/// </summary>
	public void GetCraftingStatistics(List<PlayerActions> playerActions)
	{
		PlayerActions actions = GetActions(0, playerActions);
		PlayerActions actions2 = GetActions(1, playerActions);
		PlayerActions actions3 = GetActions(2, playerActions);
		PlayerActions actions4 = GetActions(3, playerActions);
		AnalyticsTab tab = AnalyticsTab.CRAFTING;
		int craftedPowders = Sum(actions.CraftedPowders, actions2.CraftedPowders, actions3.CraftedPowders, actions4.CraftedPowders);
		SpawnData(_craftedPowder, tab, craftedPowders, "x" + craftedPowders, SupportTextCraft);
		int craftedCannonballs = Sum(actions.CraftedCannonballs, actions2.CraftedCannonballs, actions3.CraftedCannonballs, actions4.CraftedCannonballs);
		SpawnData(_craftedCannonball, tab, craftedCannonballs, "x" + craftedCannonballs, SupportTextCraft);
		// Cannonball and powder totals are stored after their rows are built; a special-ammo stat
		// is stored only in the branch that shows its row.
		AchievControl.StoreStat(StatsConstants.CRAFTED_CANNONBALLS.ToString(), craftedCannonballs);
		AchievControl.StoreStat(StatsConstants.CRAFTED_BLACKPOWDER.ToString(), craftedPowders);
		switch (CurrentRealm)
		{
		case Realm.Noobland:
			if (SceneDetails.HasSpecialBullet)
			{
				int craftedHoneyFlasks = Sum(actions.MeltedHoneyCombs, actions2.MeltedHoneyCombs, actions3.MeltedHoneyCombs, actions4.MeltedHoneyCombs);
				SpawnData(_craftedHoney, tab, craftedHoneyFlasks, "x" + craftedHoneyFlasks, SupportTextCraft);
				AchievControl.StoreStat(StatsConstants.CRAFTED_HONEYFLASK.ToString(), craftedHoneyFlasks);
			}
			break;
		case Realm.Trollmeria:
			if (SceneDetails.HasSpecialBullet)
			{
				// The Trollmeria count comes from SpawnedWaterballoons, not from a crafted
				// counter.
				int craftedWaterBalloons = Sum(actions.SpawnedWaterballoons, actions2.SpawnedWaterballoons, actions3.SpawnedWaterballoons, actions4.SpawnedWaterballoons);
				SpawnData(_craftedWaterBallon, tab, craftedWaterBalloons, "x" + craftedWaterBalloons, SupportTextCraft);
				AchievControl.StoreStat(StatsConstants.CRAFTED_WATERBALLOON.ToString(), craftedWaterBalloons);
			}
			break;
		case Realm.Punsylvania:
			if (SceneDetails.HasSpecialBullet)
			{
				int craftedChickens = Sum(actions.CraftedChickens, actions2.CraftedChickens, actions3.CraftedChickens, actions4.CraftedChickens);
				SpawnData(_craftedChicken, tab, craftedChickens, "x" + craftedChickens, SupportTextCraft);
				AchievControl.StoreStat(StatsConstants.CRAFTED_CHICKEN.ToString(), craftedChickens);
			}
			break;
		}
	}

	/// <summary>
	/// Returns the slot's PlayerStatistics, or for a missing slot a new scene GameObject named
	/// NullStatistics carrying a fresh PlayerStatistics. Each call for a missing slot creates
	/// another such object, so with two players the artillery and kill passes together add four.
	/// </summary>
	public PlayerStatistics GetStatistics(int index, List<PlayerStatistics> playerStatistics)
	{
		if (index < playerStatistics.Count)
		{
			return playerStatistics[index];
		}
		return new GameObject("NullStatistics").AddComponent<PlayerStatistics>();
	}

	/// <summary>
	/// Adds the cannonballs-shot row, then the realm's special-ammo-shot row when the scene has a
	/// special bullet; nothing is sent to the AchievementController here.
	/// </summary>
	public void GetArtilleryStatistics(List<PlayerStatistics> playerStatistics)
	{
		PlayerStatistics statistics = GetStatistics(0, playerStatistics);
		PlayerStatistics statistics2 = GetStatistics(1, playerStatistics);
		PlayerStatistics statistics3 = GetStatistics(2, playerStatistics);
		PlayerStatistics statistics4 = GetStatistics(3, playerStatistics);
		AnalyticsTab tab = AnalyticsTab.ARTILLERY;
		// The HasSpecialBullet checks below use this fresh lookup, not the SceneDetails field.
		StatisticsSceneDetails statisticsSceneDetails = UnityEngine.Object.FindObjectOfType<StatisticsSceneDetails>();
		// Shot counts are read through each slot's PlayerActions property.
		int cannonballsShot = Sum(statistics.PlayerActions.CannonballShot, statistics2.PlayerActions.CannonballShot, statistics3.PlayerActions.CannonballShot, statistics4.PlayerActions.CannonballShot);
		SpawnData(_cannonballsShot, tab, cannonballsShot, "x" + cannonballsShot, SupportTextShot);
		switch (CurrentRealm)
		{
		case Realm.Noobland:
			if (statisticsSceneDetails.HasSpecialBullet)
			{
				int honeyFlasksShot = Sum(statistics.PlayerActions.HoneyflasksShot, statistics2.PlayerActions.HoneyflasksShot, statistics3.PlayerActions.HoneyflasksShot, statistics4.PlayerActions.HoneyflasksShot);
				SpawnData(_honeyFlasksShot, tab, honeyFlasksShot, "x" + honeyFlasksShot, SupportTextShot);
			}
			break;
		case Realm.Trollmeria:
			if (statisticsSceneDetails.HasSpecialBullet)
			{
				int waterBalloonsShot = Sum(statistics.PlayerActions.WaterballoonsShot, statistics2.PlayerActions.WaterballoonsShot, statistics3.PlayerActions.WaterballoonsShot, statistics4.PlayerActions.WaterballoonsShot);
				SpawnData(_waterBallonsShot, tab, waterBalloonsShot, "x" + waterBalloonsShot, SupportTextShot);
			}
			break;
		case Realm.Punsylvania:
			if (statisticsSceneDetails.HasSpecialBullet)
			{
				int chickensShot = Sum(statistics.PlayerActions.ChickensShot, statistics2.PlayerActions.ChickensShot, statistics3.PlayerActions.ChickensShot, statistics4.PlayerActions.ChickensShot);
				SpawnData(_chickenShot, tab, chickensShot, "x" + chickensShot, SupportTextShot);
			}
			break;
		}
	}

	/// <summary>
	/// Shows each enemy type's damage as a whole percentage of castle health; at game over the
	/// shares are first rebalanced so they add up to 100.
	/// </summary>
	public void GetEnemyStatistics(LevelStatistics stats)
	{
		AnalyticsTab tab = AnalyticsTab.ENEMIES;
		float castleHealth = UnityEngine.Object.FindObjectOfType<LevelManager>().GetCastleHealth();
		// Shares are floored, e.g. 407 damage against a castle health of 1000 is 40.7 and shows as
		// 40%.
		float meleePercentage = stats.DamageBySwordsman * 100f / castleHealth;
		float rangedPercentage = stats.DamageByRanged * 100f / castleHealth;
		float miniBossPercentage = stats.DamageByMiniBoss * 100f / castleHealth;
		int meleeShare = Mathf.FloorToInt(meleePercentage);
		int rangedShare = Mathf.FloorToInt(rangedPercentage);
		int miniBossShare = Mathf.FloorToInt(miniBossPercentage);
		// Rebalancing happens only at game over; otherwise the floored shares are shown unchanged
		// and need not total 100.
		if (UIManager.Instance.isGameOver)
		{
			// The bear share only feeds the totals below; this pass never shows a bear row.
			int bearShare = 0;
			if (SceneDetails.HasBoss && CurrentRealm == Realm.Punsylvania)
			{
				float bearPercentage = stats.BearDamage * 100f / castleHealth;
				bearShare = Mathf.FloorToInt(bearPercentage);
			}
			// Takes any excess from the largest share. Ties go to melee first, then ranged over
			// miniboss, and the three branches cover every ordering, so exactly one share changes;
			// e.g. 60, 30, 15 totals 105, so melee drops to 55.
			if (meleeShare + rangedShare + miniBossShare > 100)
			{
				int excess = meleeShare + rangedShare + miniBossShare - 100;
				if (meleeShare >= rangedShare && meleeShare >= miniBossShare)
				{
					meleeShare -= excess;
				}
				else if (rangedShare > meleeShare && rangedShare >= miniBossShare)
				{
					rangedShare -= excess;
				}
				else if (miniBossShare > meleeShare && miniBossShare > rangedShare)
				{
					miniBossShare -= excess;
				}
			}
			// Gives any shortfall to the largest share under the same tie rules, e.g. floored 40,
			// 33, 25 total 98, so melee rises to 42; after both checks the three shares total
			// exactly 100.
			if (meleeShare + rangedShare + miniBossShare < 100)
			{
				int shortfall = 100 - (meleeShare + rangedShare + miniBossShare);
				if (meleeShare >= rangedShare && meleeShare >= miniBossShare)
				{
					meleeShare += shortfall;
				}
				else if (rangedShare > meleeShare && rangedShare >= miniBossShare)
				{
					rangedShare += shortfall;
				}
				else if (miniBossShare > meleeShare && miniBossShare > rangedShare)
				{
					miniBossShare += shortfall;
				}
			}
			// With the bear counted, the three displayed shares are adjusted so all four total
			// 100. Because the three already total 100, this takes bearShare off the largest one;
			// e.g. 50, 30, 20 with a bear share of 10 leaves melee at 40.
			if (SceneDetails.HasBoss && CurrentRealm == Realm.Punsylvania)
			{
				if (bearShare + meleeShare + rangedShare + miniBossShare > 100)
				{
					int excessWithBear = meleeShare + rangedShare + miniBossShare + bearShare - 100;
					if (meleeShare >= rangedShare && meleeShare >= miniBossShare)
					{
						meleeShare -= excessWithBear;
					}
					else if (rangedShare > meleeShare && rangedShare >= miniBossShare)
					{
						rangedShare -= excessWithBear;
					}
					else if (miniBossShare > meleeShare && miniBossShare > rangedShare)
					{
						miniBossShare -= excessWithBear;
					}
				}
				if (bearShare + meleeShare + rangedShare + miniBossShare < 100)
				{
					int shortfallWithBear = 100 - (meleeShare + rangedShare + miniBossShare + bearShare);
					if (meleeShare >= rangedShare && meleeShare >= miniBossShare)
					{
						meleeShare += shortfallWithBear;
					}
					else if (rangedShare > meleeShare && rangedShare >= miniBossShare)
					{
						rangedShare += shortfallWithBear;
					}
					else if (miniBossShare > meleeShare && miniBossShare > rangedShare)
					{
						miniBossShare += shortfallWithBear;
					}
				}
			}
		}
		// Only enemy types the scene contains get a row; specialists get no row in this tab.
		switch (CurrentRealm)
		{
		case Realm.Noobland:
			if (SceneDetails.HasMelee)
			{
				SpawnData(_nooblandMelee, tab, meleeShare, meleeShare.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasRanged)
			{
				SpawnData(_nooblandRanged, tab, rangedShare, rangedShare.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasMiniBoss)
			{
				SpawnData(_nooblandMiniboss, tab, miniBossShare, miniBossShare.ToString() + "%", SupportTextDamage);
			}
			break;
		case Realm.Trollmeria:
			if (SceneDetails.HasMelee)
			{
				SpawnData(_trollmeriaMelee, tab, meleeShare, meleeShare.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasRanged)
			{
				SpawnData(_trollmeriaRanged, tab, rangedShare, rangedShare.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasMiniBoss)
			{
				SpawnData(_trollmeriaMiniboss, tab, miniBossShare, miniBossShare.ToString() + "%", SupportTextDamage);
			}
			break;
		case Realm.Punsylvania:
			if (SceneDetails.HasMelee)
			{
				SpawnData(_punsylvaniaMelee, tab, meleeShare, meleeShare.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasRanged)
			{
				SpawnData(_punsylvaniaRanged, tab, rangedShare, rangedShare.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasMiniBoss)
			{
				SpawnData(_punsylvaniaMiniboss, tab, miniBossShare, miniBossShare.ToString() + "%", SupportTextDamage);
			}
			break;
		}
	}

	/// <summary>
	/// Adds rows for the realm's special mechanic, specialist and boss counters, read straight from
	/// LevelStatistics. When the level has a boss, it then starts the ContainerMover.
	/// </summary>
	public void GetSpecialStatistics(LevelStatistics stats)
	{
		AnalyticsTab tab = AnalyticsTab.SPECIAL;
		float castleHealth = UnityEngine.Object.FindObjectOfType<LevelManager>().GetCastleHealth();
		switch (CurrentRealm)
		{
		case Realm.Noobland:
			if (SceneDetails.HasSpecialist)
			{
				int enemiesBuffed = stats.EnemiesBuffed;
				SpawnData(_nooblandEnemiesBuffed, tab, enemiesBuffed, "x" + enemiesBuffed, SupportNBSpecialist01);
			}
			// A second specialist row shows the bannerman extra damage, cast to int so the
			// fraction is truncated, and printed with a percent sign.
			if (SceneDetails.HasSpecialist)
			{
				int bannermanExtraDamage = (int)stats.BannermanExtraDamage;
				SpawnData(_nooblandBuff, tab, bannermanExtraDamage, bannermanExtraDamage + "%", SupportNBSpecialist02);
			}
			if (SceneDetails.HasBoss)
			{
				int turkeySpawnedEnemies = stats.TurkeySpawnedEnemies;
				SpawnData(_turkeySpawnedEnemies, tab, turkeySpawnedEnemies, "x" + turkeySpawnedEnemies, SupportNBTurkey01);
				int turkeyDodge = stats.TurkeyDodge;
				SpawnData(_turkeyDodge, tab, turkeyDodge, "x" + turkeyDodge, SupportNBTurkey02);
				int turkeyStunned = stats.TurkeyStunned;
				SpawnData(_turkeyStunned, tab, turkeyStunned, "x" + turkeyStunned, SupportNBTurkey03);
			}
			break;
		case Realm.Trollmeria:
			if (SceneDetails.HasSpecialMechanic)
			{
				int braziersUnlit = stats.BraziersUnlit;
				SpawnData(_braziersUnLit, tab, braziersUnlit, "x" + braziersUnlit, SupportTRMechanict01);
			}
			if (SceneDetails.HasSpecialist)
			{
				int braziersUnlitByWitch = stats.BraziersUnlitByWitch;
				SpawnData(_braziersUnLitByWitch, tab, braziersUnlitByWitch, "x" + braziersUnlitByWitch, SupportTRSpecialist01);
			}
			if (SceneDetails.HasBoss)
			{
				int krampusCannons = stats.KrampusCannons;
				SpawnData(_krampusCannonsRotated, tab, krampusCannons, "x" + krampusCannons, SupportTRKrampus01);
				int krampusBraziers = stats.KrampusBraziers;
				SpawnData(_krampusBraziersExntigushed, tab, krampusBraziers, "x" + krampusBraziers, SupportTRKrampus02);
				int krampusPlayers = stats.KrampusPlayers;
				SpawnData(_krampusPlayersSwitched, tab, krampusPlayers, "x" + krampusPlayers, SupportTRKrampus03);
				int krampusItems = stats.KrampusItems;
				SpawnData(_krampusItemsDowngraded, tab, krampusItems, "x" + krampusItems, SupportTRKrampus04);
			}
			break;
		case Realm.Punsylvania:
			if (SceneDetails.HasSpecialMechanic)
			{
				int graveyardsActivated = stats.GraveyardsActivated;
				SpawnData(_graveyardsSpawn, tab, graveyardsActivated, "x" + graveyardsActivated, SupportPSMechanict01);
			}
			if (SceneDetails.HasSpecialist)
			{
				int graveyardsActivatedByMadScientist = stats.GraveyardsActivatedByMadScientist;
				SpawnData(_madScientistGraveyardSpawn, tab, graveyardsActivatedByMadScientist, "x" + graveyardsActivatedByMadScientist, SupportPSSpecialist01);
			}
			if (SceneDetails.HasBoss)
			{
				// Raw bear share, truncated and never rebalanced, e.g. 123 damage against 1000
				// health shows 12%; the enemy tab's adjustments do not reach this value.
				float bearDamage = stats.BearDamage;
				float bearDamagePercentage = bearDamage * 100f / castleHealth;
				int bearDamageShare = (int)bearDamagePercentage;
				// Uses the generic damage support text rather than a bear-specific line.
				SpawnData(_bearDamage, tab, bearDamageShare, bearDamageShare + "%", SupportTextDamage);
				int bearEnemiesSpawnedHit = stats.BearEnemiesSpawnedHit;
				SpawnData(_bearEnemiesHit, tab, bearEnemiesSpawnedHit, "x" + bearEnemiesSpawnedHit, SupportPSBear01);
				int bearEnemiesSpawnedRoar = stats.BearEnemiesSpawnedRoar;
				SpawnData(_bearEnemiesRoar, tab, bearEnemiesSpawnedRoar, "x" + bearEnemiesSpawnedRoar, SupportPSBear02);
			}
			break;
		}
		// Runs after every special row has been added; the mover is found in the scene only at
		// this point.
		if (SceneDetails.HasBoss)
		{
			UnityEngine.Object.FindObjectOfType<ContainerMover>().StartMoving();
		}
	}

	/// <summary>
	/// Sums kills per enemy type across the four slots, logs each total and stores it under the
	/// realm's stat constants. It also stores KILLED_ENEMIES and spawns no rows.
	/// </summary>
	public void GetKillsStatistics(List<PlayerStatistics> playerStatistics)
	{
		PlayerStatistics statistics = GetStatistics(0, playerStatistics);
		PlayerStatistics statistics2 = GetStatistics(1, playerStatistics);
		PlayerStatistics statistics3 = GetStatistics(2, playerStatistics);
		PlayerStatistics statistics4 = GetStatistics(3, playerStatistics);
		switch (CurrentRealm)
		{
		case Realm.Noobland:
		{
			int meleeKills = Sum(statistics.GetMeleeEnemiesKilled(), statistics2.GetMeleeEnemiesKilled(), statistics3.GetMeleeEnemiesKilled(), statistics4.GetMeleeEnemiesKilled());
			// These totals go out through LogError, so they appear at error level in the console.
			UnityEngine.Debug.LogError("Swords Kills: " + meleeKills);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_MELEE.ToString(), meleeKills);
			int rangedKills = Sum(statistics.GetRangedEnemiesKilled(), statistics2.GetRangedEnemiesKilled(), statistics3.GetRangedEnemiesKilled(), statistics4.GetRangedEnemiesKilled());
			UnityEngine.Debug.LogError("Archer Kills: " + rangedKills);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_RANGED.ToString(), rangedKills);
			int specialistKills = Sum(statistics.GetSpecialEnemiesKilled(), statistics2.GetSpecialEnemiesKilled(), statistics3.GetSpecialEnemiesKilled(), statistics4.GetSpecialEnemiesKilled());
			UnityEngine.Debug.LogError("Specialist Kills: " + specialistKills);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_SPECIALIST.ToString(), specialistKills);
			int miniBossKills = Sum(statistics.GetMiniBossesKilled(), statistics2.GetMiniBossesKilled(), statistics3.GetMiniBossesKilled(), statistics4.GetMiniBossesKilled());
			UnityEngine.Debug.LogError("Miniboss Kills: " + miniBossKills);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_MINIBOSS.ToString(), miniBossKills);
			// The overall count is the sum of the four per-type totals stored above.
			AchievControl.StoreStat(StatsConstants.KILLED_ENEMIES.ToString(), meleeKills + rangedKills + specialistKills + miniBossKills);
			break;
		}
		case Realm.Trollmeria:
		{
			int meleeKills = Sum(statistics.GetMeleeEnemiesKilled(), statistics2.GetMeleeEnemiesKilled(), statistics3.GetMeleeEnemiesKilled(), statistics4.GetMeleeEnemiesKilled());
			UnityEngine.Debug.LogError("Swords Kills: " + meleeKills);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_MELEE.ToString(), meleeKills);
			int rangedKills = Sum(statistics.GetRangedEnemiesKilled(), statistics2.GetRangedEnemiesKilled(), statistics3.GetRangedEnemiesKilled(), statistics4.GetRangedEnemiesKilled());
			UnityEngine.Debug.LogError("Archer Kills: " + rangedKills);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_RANGED.ToString(), rangedKills);
			int specialistKills = Sum(statistics.GetSpecialEnemiesKilled(), statistics2.GetSpecialEnemiesKilled(), statistics3.GetSpecialEnemiesKilled(), statistics4.GetSpecialEnemiesKilled());
			UnityEngine.Debug.LogError("Specialist Kills: " + specialistKills);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_SPECIALIST.ToString(), specialistKills);
			int miniBossKills = Sum(statistics.GetMiniBossesKilled(), statistics2.GetMiniBossesKilled(), statistics3.GetMiniBossesKilled(), statistics4.GetMiniBossesKilled());
			UnityEngine.Debug.LogError("Miniboss Kills: " + miniBossKills);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_MINIBOSS.ToString(), miniBossKills);
			AchievControl.StoreStat(StatsConstants.KILLED_ENEMIES.ToString(), meleeKills + rangedKills + specialistKills + miniBossKills);
			break;
		}
		case Realm.Punsylvania:
		{
			int meleeKills = Sum(statistics.GetMeleeEnemiesKilled(), statistics2.GetMeleeEnemiesKilled(), statistics3.GetMeleeEnemiesKilled(), statistics4.GetMeleeEnemiesKilled());
			UnityEngine.Debug.LogError("Swords Kills: " + meleeKills);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_MELEE.ToString(), meleeKills);
			int rangedKills = Sum(statistics.GetRangedEnemiesKilled(), statistics2.GetRangedEnemiesKilled(), statistics3.GetRangedEnemiesKilled(), statistics4.GetRangedEnemiesKilled());
			UnityEngine.Debug.LogError("Archer Kills: " + rangedKills);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_RANGED.ToString(), rangedKills);
			int specialistKills = Sum(statistics.GetSpecialEnemiesKilled(), statistics2.GetSpecialEnemiesKilled(), statistics3.GetSpecialEnemiesKilled(), statistics4.GetSpecialEnemiesKilled());
			UnityEngine.Debug.LogError("Specialist Kills: " + specialistKills);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_SPECIALIST.ToString(), specialistKills);
			int miniBossKills = Sum(statistics.GetMiniBossesKilled(), statistics2.GetMiniBossesKilled(), statistics3.GetMiniBossesKilled(), statistics4.GetMiniBossesKilled());
			UnityEngine.Debug.LogError("Miniboss Kills: " + miniBossKills);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_MINIBOSS.ToString(), miniBossKills);
			AchievControl.StoreStat(StatsConstants.KILLED_ENEMIES.ToString(), meleeKills + rangedKills + specialistKills + miniBossKills);
			break;
		}
		}
	}

	/// <summary>
	/// Fixed four-operand sum matching the four player slots.
	/// </summary>
	private int Sum(int p1, int p2, int p3, int p4)
	{
		return p1 + p2 + p3 + p4;
	}

	/// <summary>
	/// Builds one row: loads the icon from Resources, instantiates DataContainerPrefab under the
	/// tab's container, and fills its image, number text and support text. The tab must be one of
	/// the four handled values, otherwise container stays null and the scale line throws.
	/// </summary>
	private void SpawnData(string imagePath, AnalyticsTab tab, int? data, string numberText, string supportText)
	{
		string path = _basePath + imagePath;
		// Resources.Load returns null when no sprite exists at the path, which leaves the row's
		// image without a sprite.
		Sprite sprite = Resources.Load<Sprite>(path);
		GameObject container = null;
		switch (tab)
		{
		case AnalyticsTab.ARTILLERY:
			container = UnityEngine.Object.Instantiate(DataContainerPrefab, ArtilleryContainer.transform);
			break;
		case AnalyticsTab.CRAFTING:
			container = UnityEngine.Object.Instantiate(DataContainerPrefab, CraftingContainer.transform);
			break;
		case AnalyticsTab.ENEMIES:
			container = UnityEngine.Object.Instantiate(DataContainerPrefab, EnemiesContainer.transform);
			break;
		case AnalyticsTab.SPECIAL:
			container = UnityEngine.Object.Instantiate(DataContainerPrefab, SpecialContainer.transform);
			break;
		}
		// Resets the row's local scale to one after parenting.
		container.transform.localScale = new Vector3(1f, 1f, 1f);
		StatisticsDataContainer dataContainer = container.GetComponentInChildren<StatisticsDataContainer>();
		dataContainer.ImageComponent.sprite = sprite;
		dataContainer.NumberTextComponent.text = numberText;
		dataContainer.SupportTextComponent.text = supportText;
		// Names the row after its icon path, e.g. GO_Enemies/Noobland/UI_Icon_Noobland_Melee.
		container.name = "GO_" + imagePath;
	}
}
