/*
 * Base bench that accepts items whose id appears in itemIDArray and holds one UpgradableItem at
 * itemHolder. Leaving its trigger withdraws the interaction from the player and deselects the
 * bench. WorkDone does nothing here unless a subclass overrides it.
 */
using UnityEngine;

public class Workstation : InteractableObject
{
    public Transform itemHolder;
    public ItemID[] itemIDArray;
    
    public UpgradableItem Item { get; set; }
    public bool isSlowUpgrade { get; set; }

    public override void Start()
    {
        base.Start();
        Item = null;
    }

    /// <summary>
    /// Linear scan over the accepted ids; an empty array rejects every item.
    /// </summary>
    public bool CheckMaterial(ItemID _itemID)
    {
        for (var i = 0; i < itemIDArray.Length; i++)
        {
            if (_itemID == itemIDArray[i])
                return true;
        }

        return false;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            var player = other.GetComponent<PlayerInteractions>();
            player.RemoveInteractivity(this);
            Deselect();
        }
    }

    public virtual void WorkDone(){}
}
