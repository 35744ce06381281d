/*
 * Tracks the Zombies and Werewolves inside this trigger, at most one ZombieBear, and the roasted
 * chickens that entered it. LureEnemies points each enemy at the chickens still on the ground, or
 * back to the gate when there are none, and sends the bear after a chicken unless it is busy.
 * Chickens are added directly offline or by a master-client RPC online, and removal by reference
 * or view id re-runs the lure logic.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoastedChickenArea : MonoBehaviour
{
    public ZombieBear ZombieBear { get; set; }
    public PhotonView PhotonView { get; set; }
	public List<EnemyPunsylvania> Enemies { get; set;  }
	public List<Transform> Chickens { get; set; }

	private void Awake ()
	{
	    Enemies = new List<EnemyPunsylvania>();
	    Chickens = new List<Transform>();
        this.PhotonView = GetComponent<PhotonView>();

	    ZombieBear = null;
	}
	
	/// <summary>
	/// Entries for destroyed enemies are removed as they are found, and the index steps back so the
	/// next entry is not skipped.
	/// </summary>
	public void LureEnemies ()
	{
		for (int i = 0; i < Enemies.Count; i++)
		{
		    if (Enemies[i] == null)
		    {
		        Enemies.RemoveAt(i);
		        i--;
		        continue;
		    }
            // Only chickens that have a RoastedChicken and are not being lifted count as targets.
            // The set is rebuilt for each enemy.
            var chickensTransform = Chickens.Where(c => c.GetComponent<RoastedChicken>() != null && c.GetComponent<RoastedChicken>().IsBeingLifted == false).Select(c => c.transform).ToArray();

            if (chickensTransform.Any())
		    {
		        Enemies[i].Lured(chickensTransform);
		    }
		    else
		    {
		        Enemies[i].ReturnTargetToGate();
		    }
		}
        if (ZombieBear != null)
        {
            // In any of these busy states, the bear keeps its current behaviour and is not
            // retargeted.
            if (ZombieBear.StateManager.IsInBipedalMode)
            {
                if (ZombieBear.StateManager.CurrentBipedalState == BipedalStates.Eating
                    || ZombieBear.StateManager.CurrentBipedalState == BipedalStates.LiftingChicken
                    || ZombieBear.StateManager.CurrentBipedalState == BipedalStates.Defending
                    || ZombieBear.StateManager.CurrentBipedalState == BipedalStates.TakingDamage
                    || ZombieBear.StateManager.CurrentBipedalState == BipedalStates.Digging
                    || ZombieBear.StateManager.CurrentBipedalState == BipedalStates.Transforming
                    || ZombieBear.StateManager.CurrentBipedalState == BipedalStates.Climbing
                    || ZombieBear.StateManager.CurrentBipedalState == BipedalStates.RisingGraves)
                {
                    return;
                }

            }

            if (ZombieBear.StateManager.IsInFeralMode)
            {
                if (ZombieBear.StateManager.CurrentFeralState == FeralStates.Climbing 
                    || ZombieBear.StateManager.CurrentFeralState == FeralStates.TakingDamage
                    || ZombieBear.StateManager.CurrentFeralState == FeralStates.Transforming 
                    || ZombieBear.StateManager.CurrentFeralState == FeralStates.Roaring)
                {
                    return;
                }
            }

            // The bear picks a new target chicken before its state changes to chasing.
            ZombieBear.Chicken.ChangeTargetChicken();

            if (ZombieBear.StateManager.IsInBipedalMode)
            {
                ZombieBear.StateManager.ChangeBipedalState(BipedalStates.ChasingChicken);
            }
            else if (ZombieBear.StateManager.IsInFeralMode)
            {
                ZombieBear.StateManager.ChangeFeralState(FeralStates.ChasingChicken);
            }
        }
	}

	public void ReturnEnemiesToNormal ()
	{
	    for (int i = 0; i < Enemies.Count; i++)
	    {
	        if (Enemies[i] == null)
	        {
	            Enemies.RemoveAt(i);
	            i--;
	            continue;
	        }

	        Enemies[i].ReturnTargetToGate();
	    }

        if (ZombieBear != null)
        {
            ZombieBear.Chicken.ChangeTargetChicken();
        }
	}

	/// <summary>
	/// Removes this chicken's transform wherever it appears, then lures toward the remaining
	/// chickens or sends enemies back to the gate if none are left.
	/// </summary>
	public void RemoveChicken (RoastedChicken chicken)
	{
	    for (int i = 0; i < Chickens.Count; i++)
	    {
		    if (Chickens[i] == chicken.transform)
		    {
		        Chickens.RemoveAt(i);
		        i--;
		    }
		}

	    if (Chickens.Any())
		{
		    LureEnemies();
		}
		else
		{
		    ReturnEnemiesToNormal();
		}
	}

    /// <summary>
    /// Called on every client through RoastedChicken.UpdateChickenList. It matches chickens by
    /// their PhotonView id and then re-runs the lure logic.
    /// </summary>
    [PunRPC]
    public void RemoveChicken(int chickenViewId)
    {
        for (int i = 0; i < Chickens.Count; i++)
        {
            if (Chickens[i].GetComponent<PhotonView>().viewID == chickenViewId)
            {
                Chickens.RemoveAt(i);
            }
        }

        if (Chickens.Any())
        {
            LureEnemies();
        }
        else
        {
            ReturnEnemiesToNormal();
        }
    }

    /// <summary>
    /// Online, only the master client sends the add, as a view id, so every client records the same
    /// chicken.
    /// </summary>
    public void AddChickenToList(Collider2D other)
    {
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnChickenAddedToList(other);
            return;
        }

        if(PhotonNetwork.isMasterClient)
        {
            var viewId = other.GetComponent<PhotonView>().viewID;
            this.PhotonView.RPC("OnChickenAddedToList", PhotonTargets.All, viewId);
        }
    }

    /// <summary>
    /// Offline handler: it stores the transform, links the chicken back to this area so it can
    /// remove itself later, and re-lures.
    /// </summary>
    public void OnChickenAddedToList(Collider2D other)
    {
        Chickens.Add(other.GetComponent<RoastedChicken>().transform);
        other.GetComponent<RoastedChicken>().Area = this;
        LureEnemies();
    }

    [PunRPC]
    public void OnChickenAddedToList(int chickenViewId)
    {
        var chicken = PUN_PhotonObjectFinder.FindViewWithComponent<RoastedChicken>(chickenViewId);
        Chickens.Add(chicken.transform);
        chicken.Area = this;
        LureEnemies();
    }

    /// <summary>
    /// Zombies and Werewolves join the enemy list. A ZombieBear becomes this area's bear and is
    /// linked back to the area. A RoastedChicken is added, and enemies are re-lured whenever any
    /// chicken is present.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
	{
		if(other.GetComponent<Zombie>())
		{
		    var zombie = other.GetComponent<Zombie>();
		    Enemies.Add(zombie);
		}
		else if (other.GetComponent<Werewolf>())
		{
		    var eWerewolf = other.GetComponent<Werewolf>();
		    Enemies.Add(eWerewolf);
		}
        else if (other.GetComponent<ZombieBearCollisions>())
        {
            var zBear = other.GetComponent<ZombieBearCollisions>().bear;
            ZombieBear = zBear;
            ZombieBear.Chicken.ChickenArea = this;
        }

        if (other.GetComponent<RoastedChicken>()) 
		{
            AddChickenToList(other);
        }

		if(Chickens.Count > 0)
		{
			LureEnemies();
		}
	}

	/// <summary>
	/// Removes only the first matching entry for a leaving Zombie or Werewolf. A leaving bear is
	/// unlinked both ways.
	/// </summary>
	private void OnTriggerExit2D(Collider2D other)
	{
		if(other.GetComponent<Zombie>())
		{
			var zombie = other.GetComponent<Zombie>();
			for(int i = 0; i < Enemies.Count; i++)
			{
				if(Enemies[i] == zombie)
				{
					Enemies.RemoveAt(i);
					break;
				}
			}
		}
		else if (other.GetComponent<Werewolf>())
		{
			var eWerewolf = other.GetComponent<Werewolf>();
			for (int i = 0; i < Enemies.Count; i++)
			{
				if (Enemies[i] == eWerewolf)
				{
					Enemies.RemoveAt(i);
					break;
				}
			}
		}
        else if(other.GetComponent<ZombieBearCollisions>())
        {
            ZombieBear.Chicken.ChickenArea = null;
            ZombieBear = null;
        }
	}
}
