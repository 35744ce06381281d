/*
 * Switches a zombie bear between its bipedal and feral forms. ChangeForm runs OnFormChanged
 * locally when offline; online, only the master client calls it, as an RPC to all clients.
 * OnFormChanged starts the coroutine opposite to the current mode. Each coroutine freezes the
 * bear, plays its animation and waits a set time. It then sets the new mode and the next state
 * from the bear's lives, chicken target and lane spawn flag. The local isTransforming flag and
 * StateManager.IsTransforming both block a second change until the wait ends.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ZombieBearTransformation : MonoBehaviour {

    private ZombieBear _bear;
    private ZombieBearStateManager _state;

    public float transformToBipedalTime, transformToFeralTime;

    private bool isTransforming;

    public Color SpriteColor { get; set; }

    public GameObject roar;

    private readonly Color _white = Color.white;
    private readonly Color _magenta = Color.magenta;

    private void Awake()
    {
        _bear = GetComponent<ZombieBear>();
    }

    private void Start()
    {
      _state = _bear.StateManager;
      // The base color, restored at the end of each transformation.
      SpriteColor = _bear.Sprite.color;
    }
    public void ChangeForm()
    {
        // single player mode
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            OnFormChanged();
        }
        // multiplayer, masterclient changes form
        else if(PhotonNetwork.isMasterClient)
        {
            // Non-master clients do nothing here; they transform only when the master's RPC
            // arrives.
            _bear.PhotonView.RPC("OnFormChanged", PhotonTargets.All);
        }
      }

    [PunRPC]
    public void OnFormChanged()
    {
        // Calls that arrive during a transformation are ignored; the flag is cleared after the
        // coroutine's wait.
        if (isTransforming)
        {
            return;
        }

        isTransforming = true;

        var currentMode = _state.CurrentMode;

        _bear.Rigidbody2D.velocity = Vector2.zero;
        switch (currentMode)
        {
            case ZombieBearMode.Bipedal:
                TransformToFeral();
                break;
            case ZombieBearMode.Feral:
                TransformToBipedal();
                break;
        }
    }

    private void TransformToBipedal()
    {
        _bear.Rigidbody2D.velocity = Vector2.zero;
        if(_bear.StateManager.IsTransforming)
        {
            return;
        }
        StartCoroutine(TransformToBipedalCoroutine());
    }

    private void TransformToFeral()
    {
        _bear.Rigidbody2D.velocity = Vector2.zero;
        if (_bear.StateManager.IsTransforming)
        {
            return;
        }
        StartCoroutine(TransformToFeralCoroutine());
    }

    public IEnumerator TransformToBipedalCoroutine()
    {
        _bear.StateManager.IsTransforming = true;
        _bear.Anim.SetBool("toBipedal", true);
        // Hides health and the rage bar in bipedal form; the rage bar comes back only two seconds
        // after the next feral transformation.
        _bear.Life.ToggleHp(false);
        _bear.Rigidbody2D.velocity = Vector2.zero;
        _bear.Rage.rageBar.SetActive(false);
        yield return new WaitForSeconds(transformToBipedalTime);
        isTransforming = false;

        _bear.Anim.SetBool("toBipedal", false);
        _bear.StateManager.ChangeMode((int) ZombieBearMode.Bipedal);

        // With 4 or 2 lives left the bear raises graves; otherwise it picks a new chicken target.
        if (_bear.Life.CurrentNumberOfLives == 4 || _bear.Life.CurrentNumberOfLives == 2)
        {
            _state.ChangeBipedalState(BipedalStates.RisingGraves);
        }
        else
        {
            _bear.Chicken.ChangeTargetChicken();
            if (_bear.Life.CurrentNumberOfLives == 0)
            {
                // With no lives left the coroutine stops here, skipping the resets below and
                // leaving StateManager.IsTransforming set.
                yield break;
            }

            if (_bear.Chicken.CurrentChicken != null)
            {
                _state.ChangeBipedalState(BipedalStates.ChasingChicken);
            }
            else
            {
                _state.ChangeBipedalState(BipedalStates.Walking);
            }
            
        }
        _state.ChangeFeralState(FeralStates.None);
        _bear.StateManager.IsTransforming = false;

        // Clears the lane flag so the next feral form takes the roaring branch.
        _bear.Spawn.HasSpawnedEnemiesOnThisLane = false;

        _bear.Sprite.color = SpriteColor;
    }

    public IEnumerator TransformToFeralCoroutine()
    {
        _bear.StateManager.IsTransforming = true;

        // A current chicken that is being lifted is dropped before the change.
        if (_bear.Chicken.CurrentChicken != null)
        {
            if (_bear.Chicken.CurrentChicken.IsBeingLifted)
                _bear.Chicken.CurrentChicken.Drop();
        }
        
        _bear.Anim.SetBool("toFeral", true);
        _bear.Life.ToggleHp(true);
        _bear.Rigidbody2D.velocity = Vector2.zero;
        yield return new WaitForSeconds(transformToFeralTime);
        isTransforming = false;


        if (_bear.Anim.GetBool("toFeral"))
        {
            _bear.Anim.SetBool("toFeral", false);
        }

        _bear.StateManager.ChangeMode((int) ZombieBearMode.Feral);

        // While HasSpawnedEnemiesOnThisLane is false the bear roars, with the howl animation and
        // the roar object; otherwise it runs straight after a fresh chicken target.
        if (!_bear.Spawn.HasSpawnedEnemiesOnThisLane)
        {
            _state.ChangeFeralState(FeralStates.Roaring);
            _bear.Anim.SetBool("isHowling", true);

            roar.SetActive(true);
        }
        else
        {
            _state.ChangeFeralState(FeralStates.Running);
            _bear.Chicken.ChangeTargetChicken();
        }

        _bear.StateManager.ChangeBipedalState(BipedalStates.None);
        _bear.StateManager.IsTransforming = false;

        _bear.Rage.IsEnraged = true;

        _bear.Sprite.color = SpriteColor;

        // After 2 s, clears toFeral again, hides the roar and shows the rage bar that
        // TransformToBipedalCoroutine hid.
        yield return new WaitForSeconds(2f);

        if (_bear.Anim.GetBool("toFeral"))
        {
            _bear.Anim.SetBool("toFeral", false);
        }

        roar.SetActive(false);


        _bear.Rage.rageBar.SetActive(true);
    }

    public void BlendToWhite()
    {
        // BlendToWhite and BlendToMagenta start each other on completion, so the color cycles
        // every 0.8 s.
        _bear.Sprite.DOBlendableColor(_white, 0.4f).OnComplete(BlendToMagenta);
    }
    public void BlendToMagenta()
    {
        _bear.Sprite.DOBlendableColor(_magenta, 0.4f).OnComplete(BlendToWhite);
    }

    public void SerializeState(PhotonStream stream, PhotonMessageInfo info)
    {
        
    }
}
