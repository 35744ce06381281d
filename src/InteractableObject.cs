/*
 * Base for objects a player can select and use. Awake caches the PhotonView and SpriteRenderer,
 * Select and Deselect tint the sprite's material, and the Interact overloads are virtual hooks
 * that only return early when IsDisabled is set.
 */
using UnityEngine;

public class InteractableObject : MonoBehaviour {

	public PhotonView PhotonView { get;  set; }

	/// <summary>
	/// Reads PhotonView, so it needs Awake to have run on an object that has a PhotonView.
	/// </summary>
	public int ItemViewId { get { return PhotonView.viewID; } }

	public SpriteRenderer Spr { get; set; }

	public Color selectedColor;

	public bool IsDisabled { get; set; }

	public virtual void Awake()
	{
		PhotonView = GetComponent<PhotonView>();
		Spr = GetComponent<SpriteRenderer>();
	}

	public virtual void Start()
	{
		Deselect();
	}

	public virtual void Select()
	{
		Spr.material.color = selectedColor;
	}
	public virtual void Deselect()
	{
		// Color.clear marks the unselected state; Start and Disable both call this.
		Spr.material.color = Color.clear;
	}
	public virtual void Interact()
	{

	}
	public virtual void Interact(PlayerInteractions player)
	{
        if (IsDisabled)
            return;
    }

	public virtual void Interact(int playerId)
	{
        if (IsDisabled)
            return;
    }

	public virtual void Interact(int playerId, int itemId)
	{
        if (IsDisabled)
            return;
    }

	public virtual void Interact(int playerId, int itemId, float milliseconds)
	{
        if (IsDisabled)
            return;
    }

	public virtual void Interact(Vector3 playerPosition, int playerId)
	{
        if (IsDisabled)
            return;
    }

	public virtual void Interact(Vector3 playerPosition, int playerId, int itemId)
	{
        if (IsDisabled)
            return;
    }

	public virtual void Disable()
	{
		// The Interact overloads check this flag; Enable clears it but leaves the tint as Deselect
		// set it.
		IsDisabled = true;
		Deselect();
	}

	public virtual void Enable()
	{
		IsDisabled = false;
	}
}
