/*
 * Each use turns on only the square at lightIndex among darkSquares, then moves to the next index
 * and wraps to zero. Its trigger offers the switch to nearby players while it is enabled and they
 * are empty-handed.
 */
using UnityEngine;

public class LightSwitch : InteractableObject
{
    public GameObject[] darkSquares;
    private int lightIndex = 0;

    public override void Interact(PlayerInteractions player)
    {
        // Example with three squares: the first use leaves only square 0 active, then square 1,
        // then square 2, then square 0 again. With an empty array the index stays at 0.
        for (int i = 0; i < darkSquares.Length; i++)
        {
            if (i != lightIndex)
            {
                darkSquares[i].SetActive(false);
            }
            else
            {
                darkSquares[i].SetActive(true);
            }
        }
        lightIndex++;
        if (lightIndex >= darkSquares.Length)
        {
            lightIndex = 0;
        }
    }

    /// <summary>
    /// Checked only on entry, so carrying or disabling that changes afterwards is not rechecked
    /// until the player leaves and enters again.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions playerInteractions = other.GetComponent<PlayerInteractions>();
            if (IsDisabled)
            {
                playerInteractions.RemoveInteractivity(this);
                return;
            }

            if (playerInteractions.IsCarrying)
            {
                playerInteractions.RemoveInteractivity(this);
                return;
            }

            playerInteractions.CheckInteractivity(this);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            PlayerInteractions playerInteractions = other.GetComponent<PlayerInteractions>();
            playerInteractions.RemoveInteractivity(this);

            Deselect();
        }
    }
}
