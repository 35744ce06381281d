/*
 * Moves Krampus one area forward in a short tween and then picks his next state. DoDash checks for
 * the Dashing state and the HasDashed flag, then runs OnDash either locally or through a
 * master-client RPC. OnDash tweens him to the next area while the dash trigger is switched off.
 * The tween's completion calls EnableTrigger, which restores the trigger and chooses Slipping,
 * Walking or TeleportingToSky from the area he lands on.
 */
using UnityEngine;
using DG.Tweening;

public class KrampusDash : MonoBehaviour
{
    #region Public variables

    [Header("Dash velocity")] public float dashSpeed;
    public KrampusDashTrigger trigger;

    #endregion

    #region Private Variables

    /// <summary>
    /// Blocks a second OnDash while the tween runs; cleared in EnableTrigger.
    /// </summary>
    private bool isDashing;

    private Krampus _krampus;

    #endregion

    #region Private Functions

    #region Unity Functions
    // Awake is called when the script instance is being loaded
    void Awake()
    {
        _krampus = GetComponent<Krampus>();
    }

    #endregion

    #region Custom Functions
    public void DoDash()
    {
        // Invulnerability is set before the state checks, so it applies even when no dash starts.
        _krampus.IsInvulnerable = true;

        if (_krampus.CurrentState != KrampusState.Dashing)
            return;

        if (_krampus.HasDashed)
            return;

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnDash();
        }
        else
        {
            if(PhotonNetwork.isMasterClient)
                _krampus.PhotonView.RPC("OnDash", PhotonTargets.AllViaServer);
        }
    }

    [PunRPC]
    public void OnDash()
    {
        if (isDashing == true) return;

        isDashing = true;
        _krampus.HasDashed = true;

        _krampus.IsInvulnerable = true;

        // Dash time is the inverse of speed: a dashSpeed of 4 gives 0.25 s.
        float _duration = 1f / dashSpeed;

        var _aoe = GetTargetAoe();

        DisableTrigger();

        transform.DOLocalMoveX(_aoe.transform.position.x, _duration, false).SetEase(Ease.OutCubic).OnComplete(EnableTrigger);
        _krampus.Anim.SetTrigger("isDashing");

        AudioManager.Instance.PlayEvent("Krampus_Dash", gameObject);
    }

    private AreaOfEffect GetTargetAoe()
    {
        // Targets the area after the one being walked; a null or unlisted current area gives
        // IndexOf -1 and so index 0. Example: with 3 areas and the current one at index 2, index 3
        // is clamped to 2.
        var indexOfCurrentAoeWalked = _krampus.Movement.areaOfEffects.IndexOf(_krampus.Teleport.CurrentAoeBeingWalked) + 1;

        if(indexOfCurrentAoeWalked >= _krampus.Movement.areaOfEffects.Count)
            indexOfCurrentAoeWalked = _krampus.Movement.areaOfEffects.Count - 1;

        var _aoe = _krampus.Movement.areaOfEffects[indexOfCurrentAoeWalked];

        return _aoe;
    }

    public void EnableTrigger()
    {
        trigger.enabled = true;
        trigger.gameObject.SetActive(true);

        isDashing = false;
        _krampus.HasDashed = false;

        if(_krampus.Teleport.CurrentAoeBeingWalked != null)
        {
            //End of Dash and on Ice will start slipping
            if (_krampus.Teleport.CurrentAoeBeingWalked.Ice != null)
            {
                _krampus.CurrentState = KrampusState.Slipping;
            }
            else //Check if it started dash from teleported Aoe or from a non-teleport Aoe
            {
                // An area missing from the list gives -1, so a null AoeUntilNextTeleport leads to
                // TeleportingToSky, since no index is below -1.
                int _indexTeleportedAoe = _krampus.Movement.areaOfEffects.IndexOf(_krampus.Teleport.AoeUntilNextTeleport);
                int _indexWalkingAoe = _krampus.Movement.areaOfEffects.IndexOf(_krampus.Teleport.CurrentAoeBeingWalked);

                //if from non-teleported Aoe, Krampus will only walk at the next lane
                if(_indexWalkingAoe < _indexTeleportedAoe)
                {
                    _krampus.CurrentState = KrampusState.Walking;
                }

                else //Krampus will start teleporting
                {
                    _krampus.CurrentState = KrampusState.TeleportingToSky;

                    AudioManager.Instance.PlayEvent("Krampus_Fly", gameObject);
                }
            }
        }
        else
        {
            // Ending a dash outside every area also sends him to the sky.
            _krampus.CurrentState = KrampusState.TeleportingToSky;

            AudioManager.Instance.PlayEvent("Krampus_Fly", gameObject);
        }
    }

    public void DisableTrigger()
    {
        trigger.enabled = false;
        trigger.gameObject.SetActive(false);
    }

    #endregion

    #endregion
}
