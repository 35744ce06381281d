using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StatisticsPlayers : MonoBehaviour
{
	public GameObject ArtilleryContainer;

	public GameObject CraftingContainer;

	public GameObject EnemiesContainer;

	public GameObject SpecialContainer;

	public GameObject DataContainerPrefab;

	public StatisticsSceneDetails SceneDetails;

	public Realm CurrentRealm;

	public AchievementController AchievControl;

	private string _basePath = "UI/Statistics/";

	private string _cannonballsShot = "UI_Icon_CannonballShot";

	private string _orePath = "UI_Icon_Ore";

	private string _craftedPowder = "UI_Icon_BlackPowder";

	private string _craftedCannonball = "UI_Icon_Cannonball";

	private string _craftedHoney = "UI_Icon_HoneyFlask";

	private string _honeyFlasksShot = "UI_Icon_HoneyShot";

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
		List<PlayerStatistics> list = (from p in GameManager.Instance.players
			select p.GetComponent<PlayerStatistics>()).ToList();
		List<PlayerActions> list2 = (from p in GameManager.Instance.players
			select p.GetComponent<PlayerStatistics>().PlayerActions).ToList();
		LevelStatistics levelStatistics = UnityEngine.Object.FindObjectOfType<LevelStatistics>();
		CurrentRealm = SceneHelper.GetCurrentRealm();
		SceneDetails = UnityEngine.Object.FindObjectOfType<StatisticsSceneDetails>();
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
		GetArtilleryStatistics(list);
		GetCraftingStatistics(list2);
		GetEnemyStatistics(levelStatistics);
		GetSpecialStatistics(levelStatistics);
		GetKillsStatistics(list);
		UnityEngine.Object.FindObjectOfType<UIManager>().CheckLateCharacterUnlock();
	}

	private void Update()
	{
	}

	public PlayerActions GetActions(int index, List<PlayerActions> playerActions)
	{
		return (index < playerActions.Count) ? playerActions[index] : new PlayerActions();
	}

	public void GetCraftingStatistics(List<PlayerActions> playerActions)
	{
		PlayerActions actions = GetActions(0, playerActions);
		PlayerActions actions2 = GetActions(1, playerActions);
		PlayerActions actions3 = GetActions(2, playerActions);
		PlayerActions actions4 = GetActions(3, playerActions);
		AnalyticsTab tab = AnalyticsTab.CRAFTING;
		int num = Sum(actions.CraftedPowders, actions2.CraftedPowders, actions3.CraftedPowders, actions4.CraftedPowders);
		SpawnData(_craftedPowder, tab, num, "x" + num, SupportTextCraft);
		int num2 = Sum(actions.CraftedCannonballs, actions2.CraftedCannonballs, actions3.CraftedCannonballs, actions4.CraftedCannonballs);
		SpawnData(_craftedCannonball, tab, num2, "x" + num2, SupportTextCraft);
		AchievControl.StoreStat(StatsConstants.CRAFTED_CANNONBALLS.ToString(), num2);
		AchievControl.StoreStat(StatsConstants.CRAFTED_BLACKPOWDER.ToString(), num);
		switch (CurrentRealm)
		{
		case Realm.Noobland:
			if (SceneDetails.HasSpecialBullet)
			{
				int val3 = Sum(actions.MeltedHoneyCombs, actions2.MeltedHoneyCombs, actions3.MeltedHoneyCombs, actions4.MeltedHoneyCombs);
				SpawnData(_craftedHoney, tab, val3, "x" + val3, SupportTextCraft);
				AchievControl.StoreStat(StatsConstants.CRAFTED_HONEYFLASK.ToString(), val3);
			}
			break;
		case Realm.Trollmeria:
			if (SceneDetails.HasSpecialBullet)
			{
				int val4 = Sum(actions.SpawnedWaterballoons, actions2.SpawnedWaterballoons, actions3.SpawnedWaterballoons, actions4.SpawnedWaterballoons);
				SpawnData(_craftedWaterBallon, tab, val4, "x" + val4, SupportTextCraft);
				AchievControl.StoreStat(StatsConstants.CRAFTED_WATERBALLOON.ToString(), val4);
			}
			break;
		case Realm.Punsylvania:
			if (SceneDetails.HasSpecialBullet)
			{
				int val5 = Sum(actions.CraftedChickens, actions2.CraftedChickens, actions3.CraftedChickens, actions4.CraftedChickens);
				SpawnData(_craftedChicken, tab, val5, "x" + val5, SupportTextCraft);
				AchievControl.StoreStat(StatsConstants.CRAFTED_CHICKEN.ToString(), val5);
			}
			break;
		}
	}

	public PlayerStatistics GetStatistics(int index, List<PlayerStatistics> playerStatistics)
	{
		if (index < playerStatistics.Count)
		{
			return playerStatistics[index];
		}
		GameObject gameObject = new GameObject("NullStatistics");
		PlayerStatistics result = gameObject.AddComponent<PlayerStatistics>();
		return result;
	}

	public void GetArtilleryStatistics(List<PlayerStatistics> playerStatistics)
	{
		PlayerStatistics statistics = GetStatistics(0, playerStatistics);
		PlayerStatistics statistics2 = GetStatistics(1, playerStatistics);
		PlayerStatistics statistics3 = GetStatistics(2, playerStatistics);
		PlayerStatistics statistics4 = GetStatistics(3, playerStatistics);
		AnalyticsTab tab = AnalyticsTab.ARTILLERY;
		StatisticsSceneDetails statisticsSceneDetails = UnityEngine.Object.FindObjectOfType<StatisticsSceneDetails>();
		int num = Sum(statistics.PlayerActions.CannonballShot, statistics2.PlayerActions.CannonballShot, statistics3.PlayerActions.CannonballShot, statistics4.PlayerActions.CannonballShot);
		SpawnData(_cannonballsShot, tab, num, "x" + num, SupportTextShot);
		switch (CurrentRealm)
		{
		case Realm.Noobland:
			if (statisticsSceneDetails.HasSpecialBullet)
			{
				int val2 = Sum(statistics.PlayerActions.HoneyflasksShot, statistics2.PlayerActions.HoneyflasksShot, statistics3.PlayerActions.HoneyflasksShot, statistics4.PlayerActions.HoneyflasksShot);
				SpawnData(_honeyFlasksShot, tab, val2, "x" + val2, SupportTextShot);
			}
			break;
		case Realm.Trollmeria:
			if (statisticsSceneDetails.HasSpecialBullet)
			{
				int val3 = Sum(statistics.PlayerActions.WaterballoonsShot, statistics2.PlayerActions.WaterballoonsShot, statistics3.PlayerActions.WaterballoonsShot, statistics4.PlayerActions.WaterballoonsShot);
				SpawnData(_waterBallonsShot, tab, val3, "x" + val3, SupportTextShot);
			}
			break;
		case Realm.Punsylvania:
			if (statisticsSceneDetails.HasSpecialBullet)
			{
				int val4 = Sum(statistics.PlayerActions.ChickensShot, statistics2.PlayerActions.ChickensShot, statistics3.PlayerActions.ChickensShot, statistics4.PlayerActions.ChickensShot);
				SpawnData(_chickenShot, tab, val4, "x" + val4, SupportTextShot);
			}
			break;
		}
	}

	public void GetEnemyStatistics(LevelStatistics stats)
	{
		AnalyticsTab tab = AnalyticsTab.ENEMIES;
		float castleHealth = UnityEngine.Object.FindObjectOfType<LevelManager>().GetCastleHealth();
		float percentageDamage = stats.DamageBySwordsman * 100f / castleHealth;
		float percentageDamage2 = stats.DamageByRanged * 100f / castleHealth;
		float percentageDamage3 = stats.DamageByMiniBoss * 100f / castleHealth;
		int num = Mathf.FloorToInt(percentageDamage);
		int num2 = Mathf.FloorToInt(percentageDamage2);
		int num3 = Mathf.FloorToInt(percentageDamage3);
		if (UIManager.Instance.isGameOver)
		{
			int num4 = 0;
			if (SceneDetails.HasBoss && CurrentRealm == Realm.Punsylvania)
			{
				float percentageDamage4 = stats.BearDamage * 100f / castleHealth;
				num4 = Mathf.FloorToInt(percentageDamage4);
			}
			if (num + num2 + num3 > 100)
			{
				int num5 = num + num2 + num3 - 100;
				if (num >= num2 && num >= num3)
				{
					num -= num5;
				}
				else if (num2 > num && num2 >= num3)
				{
					num2 -= num5;
				}
				else if (num3 > num && num3 > num2)
				{
					num3 -= num5;
				}
			}
			if (num + num2 + num3 < 100)
			{
				int num6 = 100 - (num + num2 + num3);
				if (num >= num2 && num >= num3)
				{
					num += num6;
				}
				else if (num2 > num && num2 >= num3)
				{
					num2 += num6;
				}
				else if (num3 > num && num3 > num2)
				{
					num3 += num6;
				}
			}
			if (SceneDetails.HasBoss && CurrentRealm == Realm.Punsylvania)
			{
				if (num4 + num + num2 + num3 > 100)
				{
					int num7 = num + num2 + num3 + num4 - 100;
					if (num >= num2 && num >= num3)
					{
						num -= num7;
					}
					else if (num2 > num && num2 >= num3)
					{
						num2 -= num7;
					}
					else if (num3 > num && num3 > num2)
					{
						num3 -= num7;
					}
				}
				if (num4 + num + num2 + num3 < 100)
				{
					int num8 = 100 - (num + num2 + num3 + num4);
					if (num >= num2 && num >= num3)
					{
						num += num8;
					}
					else if (num2 > num && num2 >= num3)
					{
						num2 += num8;
					}
					else if (num3 > num && num3 > num2)
					{
						num3 += num8;
					}
				}
			}
		}
		int num9 = num;
		int num10 = num2;
		int num11 = num3;
		switch (CurrentRealm)
		{
		case Realm.Noobland:
			if (SceneDetails.HasMelee)
			{
				SpawnData(_nooblandMelee, tab, num9, num9.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasRanged)
			{
				SpawnData(_nooblandRanged, tab, num10, num10.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasMiniBoss)
			{
				SpawnData(_nooblandMiniboss, tab, num11, num11.ToString() + "%", SupportTextDamage);
			}
			break;
		case Realm.Trollmeria:
			if (SceneDetails.HasMelee)
			{
				SpawnData(_trollmeriaMelee, tab, num9, num9.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasRanged)
			{
				SpawnData(_trollmeriaRanged, tab, num10, num10.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasMiniBoss)
			{
				SpawnData(_trollmeriaMiniboss, tab, num11, num11.ToString() + "%", SupportTextDamage);
			}
			break;
		case Realm.Punsylvania:
			if (SceneDetails.HasMelee)
			{
				SpawnData(_punsylvaniaMelee, tab, num9, num9.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasRanged)
			{
				SpawnData(_punsylvaniaRanged, tab, num10, num10.ToString() + "%", SupportTextDamage);
			}
			if (SceneDetails.HasMiniBoss)
			{
				SpawnData(_punsylvaniaMiniboss, tab, num11, num11.ToString() + "%", SupportTextDamage);
			}
			break;
		}
	}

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
			if (SceneDetails.HasSpecialist)
			{
				int num = (int)stats.BannermanExtraDamage;
				SpawnData(_nooblandBuff, tab, num, num + "%", SupportNBSpecialist02);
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
				float bearDamage = stats.BearDamage;
				float num3 = bearDamage * 100f / castleHealth;
				int num4 = (int)num3;
				SpawnData(_bearDamage, tab, num4, num4 + "%", SupportTextDamage);
				int bearEnemiesSpawnedHit = stats.BearEnemiesSpawnedHit;
				SpawnData(_bearEnemiesHit, tab, bearEnemiesSpawnedHit, "x" + bearEnemiesSpawnedHit, SupportPSBear01);
				int bearEnemiesSpawnedRoar = stats.BearEnemiesSpawnedRoar;
				SpawnData(_bearEnemiesRoar, tab, bearEnemiesSpawnedRoar, "x" + bearEnemiesSpawnedRoar, SupportPSBear02);
			}
			break;
		}
		if (SceneDetails.HasBoss)
		{
			UnityEngine.Object.FindObjectOfType<ContainerMover>().StartMoving();
		}
	}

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
			int num2 = Sum(statistics.GetMeleeEnemiesKilled(), statistics2.GetMeleeEnemiesKilled(), statistics3.GetMeleeEnemiesKilled(), statistics4.GetMeleeEnemiesKilled());
			UnityEngine.Debug.LogError("Swords Kills: " + num2);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_MELEE.ToString(), num2);
			int num3 = Sum(statistics.GetRangedEnemiesKilled(), statistics2.GetRangedEnemiesKilled(), statistics3.GetRangedEnemiesKilled(), statistics4.GetRangedEnemiesKilled());
			UnityEngine.Debug.LogError("Archer Kills: " + num3);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_RANGED.ToString(), num3);
			int num4 = Sum(statistics.GetSpecialEnemiesKilled(), statistics2.GetSpecialEnemiesKilled(), statistics3.GetSpecialEnemiesKilled(), statistics4.GetSpecialEnemiesKilled());
			UnityEngine.Debug.LogError("Specialist Kills: " + num4);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_SPECIALIST.ToString(), num4);
			int num5 = Sum(statistics.GetMiniBossesKilled(), statistics2.GetMiniBossesKilled(), statistics3.GetMiniBossesKilled(), statistics4.GetMiniBossesKilled());
			UnityEngine.Debug.LogError("Miniboss Kills: " + num5);
			AchievControl.StoreStat(StatsConstants.KILLED_NOOBLAND_MINIBOSS.ToString(), num5);
			AchievControl.StoreStat(StatsConstants.KILLED_ENEMIES.ToString(), num2 + num3 + num4 + num5);
			break;
		}
		case Realm.Trollmeria:
		{
			int num6 = Sum(statistics.GetMeleeEnemiesKilled(), statistics2.GetMeleeEnemiesKilled(), statistics3.GetMeleeEnemiesKilled(), statistics4.GetMeleeEnemiesKilled());
			UnityEngine.Debug.LogError("Swords Kills: " + num6);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_MELEE.ToString(), num6);
			int num7 = Sum(statistics.GetRangedEnemiesKilled(), statistics2.GetRangedEnemiesKilled(), statistics3.GetRangedEnemiesKilled(), statistics4.GetRangedEnemiesKilled());
			UnityEngine.Debug.LogError("Archer Kills: " + num7);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_RANGED.ToString(), num7);
			int num8 = Sum(statistics.GetSpecialEnemiesKilled(), statistics2.GetSpecialEnemiesKilled(), statistics3.GetSpecialEnemiesKilled(), statistics4.GetSpecialEnemiesKilled());
			UnityEngine.Debug.LogError("Specialist Kills: " + num8);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_SPECIALIST.ToString(), num8);
			int num9 = Sum(statistics.GetMiniBossesKilled(), statistics2.GetMiniBossesKilled(), statistics3.GetMiniBossesKilled(), statistics4.GetMiniBossesKilled());
			UnityEngine.Debug.LogError("Miniboss Kills: " + num9);
			AchievControl.StoreStat(StatsConstants.KILLED_TROLLMERIA_MINIBOSS.ToString(), num9);
			AchievControl.StoreStat(StatsConstants.KILLED_ENEMIES.ToString(), num6 + num7 + num8 + num9);
			break;
		}
		case Realm.Punsylvania:
		{
			int num = Sum(statistics.GetMeleeEnemiesKilled(), statistics2.GetMeleeEnemiesKilled(), statistics3.GetMeleeEnemiesKilled(), statistics4.GetMeleeEnemiesKilled());
			UnityEngine.Debug.LogError("Swords Kills: " + num);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_MELEE.ToString(), num);
			int num10 = Sum(statistics.GetRangedEnemiesKilled(), statistics2.GetRangedEnemiesKilled(), statistics3.GetRangedEnemiesKilled(), statistics4.GetRangedEnemiesKilled());
			UnityEngine.Debug.LogError("Archer Kills: " + num10);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_RANGED.ToString(), num10);
			int num11 = Sum(statistics.GetSpecialEnemiesKilled(), statistics2.GetSpecialEnemiesKilled(), statistics3.GetSpecialEnemiesKilled(), statistics4.GetSpecialEnemiesKilled());
			UnityEngine.Debug.LogError("Specialist Kills: " + num11);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_SPECIALIST.ToString(), num11);
			int num12 = Sum(statistics.GetMiniBossesKilled(), statistics2.GetMiniBossesKilled(), statistics3.GetMiniBossesKilled(), statistics4.GetMiniBossesKilled());
			UnityEngine.Debug.LogError("Miniboss Kills: " + num12);
			AchievControl.StoreStat(StatsConstants.KILLED_PUNSYLVANIA_MINIBOSS.ToString(), num12);
			AchievControl.StoreStat(StatsConstants.KILLED_ENEMIES.ToString(), num + num10 + num11 + num12);
			break;
		}
		}
	}

	private int Sum(int p1, int p2, int p3, int p4)
	{
		return p1 + p2 + p3 + p4;
	}

	private void SpawnData(string imagePath, AnalyticsTab tab, int? data, string numberText, string supportText)
	{
		string path = _basePath + imagePath;
		Sprite sprite = Resources.Load<Sprite>(path);
		GameObject gameObject = null;
		switch (tab)
		{
		case AnalyticsTab.ARTILLERY:
			gameObject = (UnityEngine.Object.Instantiate(DataContainerPrefab, ArtilleryContainer.transform) as GameObject);
			break;
		case AnalyticsTab.CRAFTING:
			gameObject = (UnityEngine.Object.Instantiate(DataContainerPrefab, CraftingContainer.transform) as GameObject);
			break;
		case AnalyticsTab.ENEMIES:
			gameObject = (UnityEngine.Object.Instantiate(DataContainerPrefab, EnemiesContainer.transform) as GameObject);
			break;
		case AnalyticsTab.SPECIAL:
			gameObject = (UnityEngine.Object.Instantiate(DataContainerPrefab, SpecialContainer.transform) as GameObject);
			break;
		}
		gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		StatisticsDataContainer componentInChildren = gameObject.GetComponentInChildren<StatisticsDataContainer>();
		componentInChildren.ImageComponent.sprite = sprite;
		componentInChildren.NumberTextComponent.text = numberText;
		componentInChildren.SupportTextComponent.text = supportText;
		gameObject.name = "GO_" + imagePath;
	}
}
