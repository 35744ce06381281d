/*
 * Krampus spell that puts out every lit brazier found when it starts. Offline, OnSpellCasted
 * counts the lit braziers and then extinguishes them. Online, OnSpellCastedOnline sends an RPC so
 * that every client runs ExtinguishBraziersOnline, which extinguishes the braziers locally and
 * fires the cast's RPC events.
 */
using System.Collections.Generic;
using System.Linq;
using Photon;
using UnityEngine;

public class BrazierExtinguishSpell : KrampusSpell
{
	public GameObject effect;

	private List<Brazier> Braziers { get; set; }

	public override void Start()
	{
		base.Start();
		Braziers = new List<Brazier>();
		Braziers = FindObjectsOfType<Brazier>().ToList();
	}

	public override void OnSpellCasted()
	{
		base.OnSpellCasted();
		// The count has to come before ExtinguishBraziers runs, because afterwards every IsActive
		// is false and the statistic would receive zero.
		int litCount = Braziers.Where(b => b.IsActive).Count();
		ExtinguishBraziers();
		FindObjectOfType<LevelStatistics>().BraziersExtinguishedByKrampus(litCount);
	}

	public override void OnSpellCastedOnline()
	{
		PhotonView.RPC("ExtinguishBraziersOnline",
			PhotonTargets.All);
	}

	public override void Precast()
	{
		base.Precast();
		AudioManager.Instance.PlayEvent(
			"Krampus_Spell_Brazier",
			gameObject);

		foreach (Brazier brazier in Braziers)
		{
			if (brazier.GetComponent<KrampusSpellHand>() != null)
			{
				brazier.GetComponent<KrampusSpellHand>().ActivateHand(1.5f);
			}
		}
	}

	private void ExtinguishBraziers()
	{
		foreach (Brazier brazier in Braziers)
		{
			if (!brazier.IsActive)
			{
				continue;
			}
			brazier.IsActive = false;
			brazier.barBackground.SetActive(false);
			brazier.Extinguish();
		}
	}
	
	[PunRPC]
	public void ExtinguishBraziersOnline()
	{
		base.OnSpellCastedOnline();
		ExtinguishBraziers();
		Cast.RpcSpellCastedEvents();
	}
}
