/*
 * Turns 2D trigger contacts on Krampus into state changes on the shared Krampus component. Bullets
 * matter only while he is stunned or frozen. Area-of-effect contacts keep the teleport component's
 * current and previous area up to date. Entering ice starts a slip, and leaving ice picks the area
 * he crashes on. A slip starts locally when offline and through a master-client RPC when online.
 */
using System;
using UnityEngine;

public class KrampusCollisions : MonoBehaviour
{
    #region Private Variables

    /// <summary>
    /// Read from Krampus.Movement in Start, which Unity runs after the Awake calls of objects
    /// loaded with the scene.
    /// </summary>
    private KrampusMovement _movement;
    private Krampus _krampus;

    #endregion

    #region Private Functions

    #region Unity Functions

    // Awake is called when the script instance is being loaded
    void Awake()
    {
        _krampus = GetComponent<Krampus>();
    }

    // Start is called before the first frame update
    void Start()
    {
        _movement = _krampus.Movement;
    }

    #endregion

    #region Custom Functions

    private void OnTriggerEnter2D(Collider2D other)
    {
        // A bullet that arrives while he is neither stunned nor frozen, or while he is
        // invulnerable, falls through to the checks below.
        if (_krampus.IsInvulnerable == false && (_krampus.IsStunned || _krampus.IsFrozen) && other.GetComponent<Bullet>())
        {
            if (other.GetComponent<CannonBallBullet>())
            {
                _krampus.TakeDamage();

                // The bullet is consumed and the hit animation is set only if this damage did not
                // kill him; the rotation is reset either way.
                if (_krampus.IsDead == false)
                {
                    _krampus.CurrentState = KrampusState.TakingDamage;
                    other.GetComponent<CannonBallBullet>().DoDamage();
                    other.GetComponent<CannonBallBullet>().BulletHit();

                    _krampus.Anim.SetBool("isHit", true);
                }
                transform.eulerAngles = new Vector3(0, 0, 0);
                return;
            }
            else if (other.GetComponent<WaterBalloonBullet>())
            {
                _krampus.CurrentState = KrampusState.Frozen;
                other.GetComponent<WaterBalloonBullet>().BulletHit();

                _krampus.Anim.SetBool("isFrozen", true);
                return;
            }
        }

        // From here on nothing is handled while he is frozen, stunned, dead or taking damage, so
        // area tracking pauses as well.
        if (_krampus.IsFrozen || _krampus.IsStunned || _krampus.IsDead || _krampus.CurrentState == KrampusState.TakingDamage)
            return;

        if (other.GetComponent<AreaOfEffect>() != null)
        {
            _krampus.Teleport.CurrentAoeBeingWalked = other.GetComponent<AreaOfEffect>();
        }

        if (_krampus.CurrentState == KrampusState.Crashing || _krampus.CurrentState == KrampusState.Stunned || _krampus.CurrentState == KrampusState.TeleportingToSky)
            return;

        if (other.GetComponent<WaterBalloonIce>() != null)
        {
            if (_krampus.CurrentState == KrampusState.Slipping || _krampus.IsStunned || _krampus.IsFrozen)
                return;

            // A dash onto the area this ice covers does not start a slip here; EnableTrigger in
            // KrampusDash sets Slipping when the area under him has ice.
            if (_krampus.CurrentState == KrampusState.Dashing && other.GetComponent<WaterBalloonIce>().AreaBeingAffected == _krampus.Teleport.CurrentAoeBeingWalked)
                return;


            if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
            {
                _krampus.Movement.BeginSlipping();
            }
            else
            {
                // Only the master client sends the RPC, and PhotonTargets.All runs BeginSlipping
                // on every client.
                if(PhotonNetwork.isMasterClient)
                    _krampus.PhotonView.RPC("BeginSlipping", PhotonTargets.All);
            }
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Re-set on every physics step while inside, so when leaving one of two overlapping areas
        // clears it, the one still occupied is restored.
        if (other.GetComponent<AreaOfEffect>() != null)
        {
            _krampus.Teleport.CurrentAoeBeingWalked = other.GetComponent<AreaOfEffect>();
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<AreaOfEffect>() != null)
        {
            _krampus.Teleport.PreviousAoeWalked = _krampus.Teleport.CurrentAoeBeingWalked;

            _krampus.Teleport.CurrentAoeBeingWalked = null;
        }

        if (_krampus.CurrentState == KrampusState.Crashing || _krampus.IsDead || _krampus.CurrentState == KrampusState.Stunned || _krampus.CurrentState == KrampusState.TeleportingToSky || _krampus.CurrentState == KrampusState.TakingDamage)
            return;

        if (other.GetComponent<WaterBalloonIce>() != null)
        {
            var aoeBeingAffected = other.GetComponent<WaterBalloonIce>().AreaBeingAffected;
            // Crash target: with three areas, ice on index 1 checks index 2 and crashes there
            // unless that area has ice too; ice on index 2 meets 2 >= 2 and crashes on its own
            // area.
            int indexOfAoeBeingExisted = _movement.areaOfEffects.IndexOf(aoeBeingAffected);

            if (indexOfAoeBeingExisted >= _movement.areaOfEffects.Count - 1)
            {
                _krampus.Movement.CrashAoe = _movement.areaOfEffects[indexOfAoeBeingExisted];
                _krampus.CurrentState = KrampusState.Crashing;
                _krampus.Movement.slipParticle.gameObject.SetActive(false);
            }
            else
            {
                var afterAoe = _movement.areaOfEffects[indexOfAoeBeingExisted + 1];

                //If there's ice on the next area, don't crash
                if (afterAoe.Ice != null)
                    return;

                _krampus.Teleport.AoeUntilNextTeleport = afterAoe;
                _krampus.Movement.CrashAoe = afterAoe;
                _krampus.CurrentState = KrampusState.Crashing;
                _krampus.Movement.slipParticle.gameObject.SetActive(false);
            }
        }
    }
    #endregion


    #endregion

}
