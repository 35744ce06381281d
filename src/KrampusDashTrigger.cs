/*
 * Puts Krampus into the Dashing state, which KrampusDash.DoDash requires, when a cannon ball or
 * water balloon enters this collider; KrampusDash deactivates this object during the dash itself.
 */
using UnityEngine;

public class KrampusDashTrigger : MonoBehaviour
{
    #region Public variables

    public Krampus krampus;

    #endregion

    #region Public Functions

    #region Unity Functions

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Contacts are ignored while he is teleporting, slipping, crashing, already dashing,
        // taking damage, frozen or stunned.
        if (krampus.CurrentState == KrampusState.TeleportingToSky || krampus.CurrentState == KrampusState.TeleportingToLane || krampus.CurrentState == KrampusState.Slipping || krampus.CurrentState == KrampusState.Crashing || krampus.CurrentState == KrampusState.Dashing || krampus.CurrentState == KrampusState.TakingDamage || krampus.IsFrozen || krampus.IsStunned)
            return;

        if (other.GetComponent<CannonBallBullet>() != null || other.GetComponent<WaterBalloonBullet>() != null)
        {
            krampus.CurrentState = KrampusState.Dashing;
        }
    }

    #endregion

    #endregion
}
