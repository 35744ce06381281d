/*
 * Fills the end-of-level statistics table with four player columns from the PlayerStatistics
 * component on each of GameManager's players. Start asks StatisticsBuilder to create the crafting
 * and shots rows, then sets four values on each row property; this class never assigns those
 * properties itself. Columns beyond the players present are padded with placeholder data.
 * Realm-specific rows are chosen by the current realm. Update lets any input device scroll
 * whichever ScrollRect ActiveScroll holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class StatisticsUi : MonoBehaviour {
	StatisticsBuilder _statisticsBuilder;
	/// <summary>
	/// Scroll target for D-pad and stick input; Start sets it to the crafting scroll.
	/// </summary>
	public ScrollRect ActiveScroll {get; set;}
	public ScrollRect craftingScroll;
	public ScrollRect shotsScroll;
	public ScrollRect enemiesScroll;

	public StatisticsRow OresRow {get;set;}
	public StatisticsRow MeltedOresRow {get;set;}
	public StatisticsRow CannonballRow {get;set;}
	public StatisticsRow LoadedCannonballsRow {get;set;}
	public StatisticsRow RawpowdersRow {get;set;}
	public StatisticsRow BlackpowdersRow {get;set;}
	public StatisticsRow LoadedPowdersRow {get;set;}
	public StatisticsRow SpawnedSpecialItemsRow {get;set;}
	public StatisticsRow CraftedSpecialItemsRow {get;set;}
	public StatisticsRow LoadedSpecialItemsRow {get;set;}
	public StatisticsRow SpawnedTorchesRow {get;set;}
	public StatisticsRow BraziersLitRow {get;set;}
	public StatisticsRow BatteriesReplacedRow {get;set;}


	public StatisticsRow CannonballsShotRow {get;set;}
	public StatisticsRow SpecialBulletsShotRow {get;set;}
	public StatisticsRow CannonsCleanedRow {get;set;}
	public StatisticsRow MeleeEnemiesKilledRow {get;set;}
	public StatisticsRow RangedEnemiesKilledRow {get;set;}
	public StatisticsRow MiniBossesKilledRow {get;set;}
	public StatisticsRow SpecialEnemiesKilledRow {get;set;}

	void Awake()
	{
		_statisticsBuilder = GetComponent<StatisticsBuilder>();
	}

	void Start()
	{
		// Both lists follow the order of GameManager's players, so index 0 is the first player in
		// either.
		var playerStatistics = GameManager.Instance.players.Select(p => p.GetComponent<PlayerStatistics>()).ToList();
		var playerActions = GameManager.Instance.players.Select(p => p.GetComponent<PlayerStatistics>().PlayerActions).ToList();

		ActiveScroll = craftingScroll;
		// Rows are created before the Get calls below write values into the row properties.
		_statisticsBuilder.CreateCraftingRows(craftingScroll);
		_statisticsBuilder.CreateShotsRows(shotsScroll);

		GetCraftingStatistics(playerActions);
		GetShootingStatistics(playerStatistics);
	}

	public void Update()
	{
		foreach (var device in InputManager.Devices)
		{
			// A stick counts only past 0.8 either way. Positive y velocity pushes the content
			// upward to reveal lower rows, so down input uses +200 and up input -200.
			if (device.DPadDown.IsPressed || (device.LeftStickY.IsPressed && device.LeftStickY.Value < -.8f))
				ActiveScroll.velocity = new Vector2(0, 200);

			// This check runs after the down test, so when both fire on one device, or across
			// several devices in a frame, the last assignment wins.
			if (device.DPadUp.IsPressed || (device.LeftStickY.IsPressed && device.LeftStickY.Value > .8f))
				ActiveScroll.velocity = new Vector2(0, -200);
		}
	}

	public PlayerActions GetActions(int index, List<PlayerActions> playerActions)
	{
		// Example: with two players, indices 2 and 3 get a fresh PlayerActions, so the third and
		// fourth columns show whatever a new instance holds.
		return index < playerActions.Count ? playerActions[index] : new PlayerActions();
	}

	public void GetCraftingStatistics(List<PlayerActions> playerActions)
	{
		// Always four columns, whatever the player count.
		var player1 = GetActions(0, playerActions);
		var player2 = GetActions(1, playerActions);
		var player3 = GetActions(2, playerActions);
		var player4 = GetActions(3, playerActions);

		OresRow.SetValues(player1.SpawnedOres, player2.SpawnedOres, player3.SpawnedOres, player4.SpawnedOres);
		MeltedOresRow.SetValues(player1.MeltedOres, player2.MeltedOres, player3.MeltedOres, player4.MeltedOres);
		CannonballRow.SetValues(player1.CraftedCannonballs, player2.CraftedCannonballs, player3.CraftedCannonballs, player4.CraftedCannonballs);
		LoadedCannonballsRow.SetValues(player1.CannonballsLoadedIntoCannon, player2.CannonballsLoadedIntoCannon, player3.CannonballsLoadedIntoCannon, player4.CannonballsLoadedIntoCannon);
		RawpowdersRow.SetValues(player1.SpawnedPowders, player2.SpawnedPowders, player3.SpawnedPowders, player4.SpawnedPowders);
		BlackpowdersRow.SetValues(player1.CraftedPowders, player2.CraftedPowders, player3.CraftedPowders, player4.CraftedPowders);
		LoadedPowdersRow.SetValues(player1.PowdersLoadedIntoCannon, player2.PowdersLoadedIntoCannon, player3.PowdersLoadedIntoCannon, player4.PowdersLoadedIntoCannon);

		// Special item rows depend on the realm, so they are filled separately from the same four
		// players.
		SetSpecialItemsRows(player1, player2, player3, player4);
	}

	public PlayerStatistics GetStatistics(int index, List<PlayerStatistics> playerStatistics)
	{
		if(index < playerStatistics.Count)
			return playerStatistics[index];
		else
		{
			// Each call creates a new scene GameObject per missing player, carrying a
			// PlayerStatistics so the reads below have an object to query.
			GameObject go = new GameObject("NullStatistics");
			PlayerStatistics ps = go.AddComponent<PlayerStatistics>();
			return ps;
		}
  }

	public void GetShootingStatistics(List<PlayerStatistics> playerStatistics)
	{
		var player1 = GetStatistics(0, playerStatistics);
		var player2 = GetStatistics(1, playerStatistics);
		var player3 = GetStatistics(2, playerStatistics);
		var player4 = GetStatistics(3, playerStatistics);

		// Cannonballs shot is the number of entries in PlayerShots, not a stored counter.
		CannonballsShotRow.SetValues(player1.PlayerShots.Count(), player2.PlayerShots.Count(), player3.PlayerShots.Count(), player4.PlayerShots.Count());
		CannonsCleanedRow.SetValues(player1.PlayerActions.CannonsCleaned, player2.PlayerActions.CannonsCleaned, player3.PlayerActions.CannonsCleaned, player4.PlayerActions.CannonsCleaned);

		MeleeEnemiesKilledRow.SetValues(player1.GetMeleeEnemiesKilled(), player2.GetMeleeEnemiesKilled(), player3.GetMeleeEnemiesKilled(), player4.GetMeleeEnemiesKilled());
		RangedEnemiesKilledRow.SetValues(player1.GetRangedEnemiesKilled(), player2.GetRangedEnemiesKilled(), player3.GetRangedEnemiesKilled(), player4.GetRangedEnemiesKilled());
		MiniBossesKilledRow.SetValues(player1.GetMiniBossesKilled(), player2.GetMiniBossesKilled(), player3.GetMiniBossesKilled(), player4.GetMiniBossesKilled());
		SpecialEnemiesKilledRow.SetValues(player1.GetSpecialEnemiesKilled(), player2.GetSpecialEnemiesKilled(), player3.GetSpecialEnemiesKilled(), player4.GetSpecialEnemiesKilled());

		SetSpecialBulletsAndEnemiesRows(player1, player2, player3, player4);
	}

	/// <summary>
	/// Callers pass exactly four entries in column order; indices 0 to 3 are read directly.
	/// </summary>
	public void SetSpecialItemsRows(params PlayerActions[] playerActions)
	{
		var currentRealm = SceneHelper.GetCurrentRealm();
		// Only Noobland, Trollmeria and Punsylvania set rows; any other realm leaves these rows as
		// the builder made them.
		switch (currentRealm)
		{
			case Realm.Noobland:
				SpawnedSpecialItemsRow.SetValues(playerActions[0].SpawnedHoneycombs, playerActions[1].SpawnedHoneycombs, playerActions[2].SpawnedHoneycombs, playerActions[3].SpawnedHoneycombs);
				CraftedSpecialItemsRow.SetValues(playerActions[0].MeltedHoneyCombs, playerActions[1].MeltedHoneyCombs, playerActions[2].MeltedHoneyCombs, playerActions[3].MeltedHoneyCombs);
				LoadedSpecialItemsRow.SetValues(playerActions[0].HoneyflasksLoadedIntoCannon, playerActions[1].HoneyflasksLoadedIntoCannon, playerActions[2].HoneyflasksLoadedIntoCannon, playerActions[3].HoneyflasksLoadedIntoCannon);
				break;
			case Realm.Trollmeria:
				// Trollmeria does not set CraftedSpecialItemsRow here, and only Trollmeria sets
				// the torch and brazier rows.
				SpawnedSpecialItemsRow.SetValues(playerActions[0].SpawnedWaterballoons, playerActions[1].SpawnedWaterballoons, playerActions[2].SpawnedWaterballoons, playerActions[3].SpawnedWaterballoons);
				LoadedSpecialItemsRow.SetValues(playerActions[0].WaterballoonLoadedIntoCannon, playerActions[1].WaterballoonLoadedIntoCannon, playerActions[2].WaterballoonLoadedIntoCannon, playerActions[3].WaterballoonLoadedIntoCannon);
				SpawnedTorchesRow.SetValues(playerActions[0].SpawnedTorches, playerActions[1].SpawnedTorches, playerActions[2].SpawnedTorches, playerActions[3].SpawnedTorches);
				BraziersLitRow.SetValues(playerActions[0].BraziersLit, playerActions[1].BraziersLit, playerActions[2].BraziersLit, playerActions[3].BraziersLit);
				break;
			case Realm.Punsylvania:
				SpawnedSpecialItemsRow.SetValues(playerActions[0].SpawnedEggs, playerActions[1].SpawnedEggs, playerActions[2].SpawnedEggs, playerActions[3].SpawnedEggs);
				CraftedSpecialItemsRow.SetValues(playerActions[0].CraftedChickens, playerActions[1].CraftedChickens, playerActions[2].CraftedChickens, playerActions[3].CraftedChickens);
				LoadedSpecialItemsRow.SetValues(playerActions[0].ChickensLoadedIntoCannon, playerActions[1].ChickensLoadedIntoCannon, playerActions[2].ChickensLoadedIntoCannon, playerActions[3].ChickensLoadedIntoCannon);
				// Only Punsylvania sets batteries replaced.
				BatteriesReplacedRow.SetValues(playerActions[0].BatteriesReplaced, playerActions[1].BatteriesReplaced, playerActions[2].BatteriesReplaced, playerActions[3].BatteriesReplaced);
				break;
		}
    }

    public void SetSpecialBulletsAndEnemiesRows(params PlayerStatistics[] playersStatistics)
	{
		// Same realm switch as SetSpecialItemsRows, choosing which special shot counter fills the
		// row; other realms leave it unset.
		var currentRealm = SceneHelper.GetCurrentRealm();

		switch (currentRealm)
		{
			case Realm.Noobland:
				SpecialBulletsShotRow.SetValues(
					playersStatistics[0].PlayerActions.HoneyflasksShot, 
					playersStatistics[1].PlayerActions.HoneyflasksShot, 
					playersStatistics[2].PlayerActions.HoneyflasksShot, 
					playersStatistics[3].PlayerActions.HoneyflasksShot);
				break;
			case Realm.Trollmeria:
				SpecialBulletsShotRow.SetValues(
					playersStatistics[0].PlayerActions.WaterballoonsShot,
					playersStatistics[1].PlayerActions.WaterballoonsShot, 
					playersStatistics[2].PlayerActions.WaterballoonsShot, 
					playersStatistics[3].PlayerActions.WaterballoonsShot);
				break;
			case Realm.Punsylvania:
				SpecialBulletsShotRow.SetValues(
					playersStatistics[0].PlayerActions.ChickensShot, 
					playersStatistics[1].PlayerActions.ChickensShot, 
					playersStatistics[2].PlayerActions.ChickensShot, 
					playersStatistics[3].PlayerActions.ChickensShot);
				break;
		}
	}
}
