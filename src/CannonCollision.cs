/*
 * Decides, on each physics step a player overlaps the cannon, whether that player may interact
 * with it. A Ready or Dirty cannon is claimed as the player's cannon and selected, while an Empty
 * one is offered only for items it can take. Leaving the trigger undoes the selection, the
 * trajectory display and the claim.
 */
using UnityEngine;

public class CannonCollision : MonoBehaviour
{
    private CannonBase _cBase;
    
    void Awake ()
    {
        _cBase = GetComponent<CannonBase>();
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions player = other.GetComponent<PlayerInteractions>();
            _cBase.CannonShot.ShowTrajectory = true;

            if (_cBase.CannonStates.CannonState == CannonState.Ready ||
                _cBase.CannonStates.CannonState == CannonState.Dirty)
            {
                player.Cannon = _cBase;

                player.RemoveInteractivity(_cBase);
                _cBase.CannonShot.ShowTrajectory = true;
                _cBase.Select();
                return;
            }
            
            if (player.IsCarrying)
            {
                if (player.Item != null)
                {
                    // Black powder is refused once the powder slot is already filled, before the
                    // general material check.
                    if (player.Item.itemID == ItemID.BlackPowder && _cBase.CannonSlots.BlackPowderReady)
                    {
                        player.RemoveInteractivity(_cBase);
                        return;
                    }
                    
                    if (_cBase.CannonStates.CheckMaterial(player.Item.itemID))
                    {
                        player.CheckInteractivity(_cBase);
                        return;
                    }

                    player.RemoveInteractivity(_cBase);
                }
            }
            else
            {
                _cBase.CannonShot.ShowTrajectory = true;
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions player = other.GetComponent<PlayerInteractions>();
            player.RemoveInteractivity(_cBase);
            _cBase.Deselect();
            _cBase.CannonShot.ShowTrajectory = false;
            // The claim is cleared only if this cannon still holds it, so a cannon the player has
            // since moved to is kept.
            if (player.Cannon == _cBase) player.Cannon = null;
        }
    }
}
