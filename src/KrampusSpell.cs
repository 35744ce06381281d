/*
 * Base for Krampus spells. It caches the cast component from Krampus in Start and manages its
 * WasSpellPrecasted flag, which both precast methods set and both cast methods clear; an override
 * that skips the base call leaves the flag unchanged.
 */
using UnityEngine;

public class KrampusSpell : MonoBehaviour
{
	public Krampus krampus;

	[Header("Spell variables")]
	public SpriteRenderer spellDescription;
	public int spellId;
	public int castTime;
	public float precastTime;
	public int probability;
	public float iconAngle;

	protected KrampusCast Cast;
	
	public PhotonView PhotonView { get; set; }
	
	public virtual void Awake()
	{
		PhotonView = GetComponent<PhotonView>();
	}

	public virtual void Start () 
	{
		Cast = krampus.Cast;
	}

	public virtual void Precast()
	{
		Cast.WasSpellPrecasted = true;
	}

	public virtual void PrecastOnline()
	{
		Cast.WasSpellPrecasted = true;
	}
	
	public virtual void OnSpellCasted()
	{
		Cast.WasSpellPrecasted = false;
	}

	public virtual void OnSpellCastedOnline()
	{
		Cast.WasSpellPrecasted = false;
	}
}
