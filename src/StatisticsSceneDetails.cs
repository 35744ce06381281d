/*
 * Seven inspector-set bool flags for a scene; the class only stores them.
 */
using UnityEngine;

public class StatisticsSceneDetails : MonoBehaviour
{
	public bool HasMelee;
	public bool HasRanged;
	public bool HasSpecialist;
	public bool HasMiniBoss;
	public bool HasSpecialBullet;
	public bool HasSpecialMechanic;
	public bool HasBoss;
}
