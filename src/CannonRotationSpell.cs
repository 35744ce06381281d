/*
 * Krampus spell that picks one of two cannon groups and shifts the rotation and area of effect of
 * its cannons along the list. Precast draws the group index, 0 for upper and 1 for lower. Offline
 * it applies the index directly; online only the master client draws it and broadcasts it through
 * OnSpellPrecasted, so every client stores the same _selectedCannons. The cast then calls
 * InvertCannonsAxis with that stored index, either locally or as an RPC to all clients.
 */
using System.Collections.Generic;
using DG.Tweening;
using Photon;
using UnityEngine;

public class CannonRotationSpell : KrampusSpell
{
	public List<CannonBase> upperCannons;
	public List<CannonBase> lowerCannons;

	/// <summary>
	/// Group index written by OnSpellPrecasted and read at cast time: 0 selects upperCannons and 1
	/// selects lowerCannons; any other value leaves both groups unchanged.
	/// </summary>
	private int _selectedCannons;

	public GameObject effect;

	public Color swapEffectColor;

	public override void OnSpellCasted()
	{
		base.OnSpellCasted();
		InvertCannonsAxis(_selectedCannons);
		FindObjectOfType<LevelStatistics>().CannonsRotatedByKrampus();
	}
	
	public override void OnSpellCastedOnline()
	{
		PhotonView.RPC("InvertCannonsAxis",
			PhotonTargets.All,
			_selectedCannons);
	}

	[PunRPC]
	public void InvertCannonsAxis(int rnd)
	{
		base.OnSpellCastedOnline();

		switch (rnd)
		{
			case 0:
				SwapCannonForces(upperCannons);
				break;
			case 1:
				SwapCannonForces(lowerCannons);
				break;
		}
		
		if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
		{
			Cast.RpcSpellCastedEvents();
		}
	}

	/// <summary>
	/// Each pass swaps rotation and areaOfEffect between cannon i and cannon i+1, so the first
	/// cannon's values move one step down the list per pass. With three cannons holding A, B, C,
	/// pass 0 gives B, A, C and pass 1 gives B, C, A; the middle cannons are in two pairs and flash
	/// twice.
	/// </summary>
	private void SwapCannonForces(List<CannonBase> cannons)
	{
		for (int i = 0; i < cannons.Count - 1; i++)
		{
			var prevCannon = cannons[i];
			var nextCannon = (i + 1 >= cannons.Count) ? cannons[0] : cannons[i + 1];
			
			// Swap rotation and color
			var toTempQuat = nextCannon.transform.rotation;
			AreaOfEffect tempAoE = nextCannon.CannonShot.areaOfEffect;
			nextCannon.CannonShot.areaOfEffect = prevCannon.CannonShot.areaOfEffect;
			nextCannon.transform.rotation = prevCannon.transform.rotation;
			nextCannon.Spr.DOBlendableColor(swapEffectColor, 0.5f).SetLoops(2, LoopType.Yoyo);
			
			// Swap rotation and color back
			prevCannon.CannonShot.areaOfEffect = tempAoE;
			prevCannon.transform.rotation = toTempQuat;
			prevCannon.Spr.DOBlendableColor(swapEffectColor, 0.5f).SetLoops(2, LoopType.Yoyo);
		}
	}

	public override void Precast()
	{
		base.Precast();
		int rnd = RandomGenerator.Range(0, 2);
		
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			OnSpellPrecasted(rnd);
		}
		else
		{
			if (PhotonNetwork.isMasterClient)
				PhotonView.RPC("OnSpellPrecasted", PhotonTargets.All, rnd);
		}
	}

	[PunRPC]
	public void OnSpellPrecasted(int selectedCannons)
	{
		_selectedCannons = selectedCannons;
		PrecastEffects();
		AudioManager.Instance.PlayEvent(
			"Krampus_Spell_Cannon_Swap",
			gameObject);
	}

	private void PrecastEffects()
	{
		List<CannonBase> cannons = new List<CannonBase>();
		switch (_selectedCannons)
		{
			case 0:
				cannons = upperCannons;
				break;
			case 1:
				cannons = lowerCannons;
				break;
		}

		foreach (CannonBase cannon in cannons)
		{
			if (cannon.GetComponent<KrampusSpellHand>() != null)
			{
				cannon.GetComponent<KrampusSpellHand>().ActivateHand(3.5f);
			}
		}
	}
}
