/*
 * Raises grave objects around the zombie bear boss, and the number of lives the boss has left
 * decides which set of graves rises. RisingGraves is called every frame during the rising state.
 * It keeps the rising animation on, and once its timer reaches risingGravesTime it raises the
 * graves and moves the bipedal state machine to chasing a chicken or to walking. Offline the
 * graves rise straight through the list overload. Online only the master client sends the
 * parameterless RPC, and each client runs it to pick and raise the same kind of list itself.
 * SerializeState keeps the flag and the timer in step between clients.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZombieBearGraveSpawner : MonoBehaviour
{
    public bool HasStartedRisingGraves { get; set; }
    public float risingGravesTime;
    public List<Grave> startGraves;
    public List<Grave> normalGraves;
    public List<Grave> hardGraves;

    private ZombieBear _bear;
    /// <summary>
    /// Seconds spent in the rising state so far. It is reset to 0 when the graves rise, and
    /// SerializeState overwrites it on receiving clients.
    /// </summary>
    private float _risingGravesTimer;

    void Awake()
    {
        _bear = GetComponent<ZombieBear>();
        HasStartedRisingGraves = false;
    }

    public void RisingGraves()
    {
        _bear.Anim.SetBool("isRisingGraves", true);
        _bear.Anim.SetBool("isWalking", false);

        // Example: with risingGravesTime 2 and frames of 0.5 s, the fourth call brings the timer
        // to 2 and raises the graves.
        _risingGravesTimer += Time.deltaTime;
        if (_risingGravesTimer >= risingGravesTime)
        {
            _risingGravesTimer = 0;
            RiseGraves();
            _bear.Anim.SetBool("isRisingGraves",false);
            // The target is chosen again before the state change, so the branch below can test
            // whether there is a chicken to chase.
            _bear.Chicken.ChangeTargetChicken();
            if (_bear.Chicken.CurrentChicken != null)
            {
                _bear.StateManager.ChangeBipedalState(BipedalStates.ChasingChicken);
            }
            else
            {
                _bear.StateManager.ChangeBipedalState(BipedalStates.Walking);
            }     
        }
    }

    public void RiseGraves()
    {
        // Only exactly 6, 4 or 2 lives select a list. Any other count, such as 5 or 0, returns
        // without raising anything or sending an RPC.
        var graveList = new List<Grave>();
        // depending on the boss's life get the specific grave list to spawn zombies
        if (_bear.Life.CurrentNumberOfLives == 6)
        {
            // ToList makes a new list, so the call below works on a copy and not on the inspector
            // field.
            graveList = startGraves.ToList();
        }
        else if (_bear.Life.CurrentNumberOfLives == 4)
        {
            graveList = normalGraves.ToList();
        }
        else if (_bear.Life.CurrentNumberOfLives == 2)
        {
            graveList = hardGraves.ToList();
        }
        else
        {
            return;
        }

        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnGravesRisen(graveList); 
        }
        else if (PhotonNetwork.isMasterClient)
        {
            // The RPC carries no arguments, so it reaches the parameterless OnGravesRisen
            // overload, which picks the list again from each client's own life count.
            _bear.PhotonView.RPC("OnGravesRisen",PhotonTargets.All);
        }
    }

    public void OnGravesRisen(List<Grave> graves)
    {
        foreach(var grave in graves)
        {
            TweenGraveUp(grave);
        }

        // graves rise sound     
        AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Spawn_Graves", gameObject);
        AudioManager.Instance.PlayEvent("Graveyard_Spawn", gameObject);
    }

    /// <summary>
    /// Raises one grave chosen by RandomGenerator from each side list and, unlike the other
    /// overloads, plays no sound.
    /// </summary>
    public void OnGravesRisen(List<Grave> leftSideGraves, List<Grave> rightSideGraves)
    {
        //grave animation
        var randomLeftGrave = RandomGenerator.GetRandomObject(leftSideGraves);
        var randomRightGrave = RandomGenerator.GetRandomObject(rightSideGraves);

        TweenGraveUp(randomLeftGrave);
        TweenGraveUp(randomRightGrave);
    }
    
    [PunRPC]
    public void OnGravesRisen()
    {
        // graves rise sound     
        AudioManager.Instance.PlayEvent("Teddy_Bear_Feral_Spawn_Graves", gameObject);
        AudioManager.Instance.PlayEvent("Graveyard_Spawn", gameObject);
        _bear.Anim.SetBool("isRisingGraves", false);

        // Clears HasStartedRisingGraves on every client that runs this RPC.
        HasStartedRisingGraves = false;
        var graveList = new List<Grave>();
        if (_bear.Life.CurrentNumberOfLives == 6)
        {
            graveList = startGraves.ToList();
        }
        else if (_bear.Life.CurrentNumberOfLives == 4)
        {
            graveList = normalGraves.ToList();
        }
        else if (_bear.Life.CurrentNumberOfLives == 2)
        {
            graveList = hardGraves.ToList();
        }
        
        foreach (var grave in graveList)
        {
            TweenGraveUp(grave);
        }
    }

    public void TweenGraveUp(Grave grave)
    {   
        // The grave is activated before its Animator parameter is set, so an inactive grave
        // becomes visible and starts its raising animation.
        grave.gameObject.SetActive(true);
        grave.GetComponent<Animator>().SetBool("isRaising", true);
    }


    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        // Both branches must handle the same values in the same order, the bool and then the
        // float, because ReceiveNext returns them by position.
        if (stream.isWriting)
        {
            stream.SendNext(HasStartedRisingGraves);
            stream.SendNext(_risingGravesTimer);
        }
        else
        {
            HasStartedRisingGraves = (bool)stream.ReceiveNext();
            _risingGravesTimer = (float)stream.ReceiveNext();
        }
    }
}
