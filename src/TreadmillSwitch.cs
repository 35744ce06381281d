/*
 * A lever that reverses a set of treadmills. Each flip negates the AreaEffector2D force and the
 * TreadmillEffector push, fires the switch animations, mirrors the belt sprites and toggles the
 * base animators' isRight flag. Start applies one flip when isRightSide is false. Interact runs
 * the flip locally when offline or through an RPC when online. The trigger callbacks register the
 * switch with a nearby player who is not carrying anything.
 */
using UnityEngine;

public class TreadmillSwitch : InteractableObject
{
    public AreaEffector2D[] treadmills;
    public TreadmillEffector[] playerTreadmills; 
    public Animator[] switches;
    public SpriteRenderer[] treadMillsSprites;
    public Animator[] treadMillsBaseAnimators;
    
    public bool isRightSide;

    private void Start()
    {
        // Same steps as ChangeDirection minus the sound and the IsDisabled check, so a left-side
        // lever begins in the opposite state.
        if (!isRightSide)
        {
            foreach(AreaEffector2D treadmill in treadmills)
            {
                treadmill.forceMagnitude *= -1;
            }

            foreach(Animator s in switches)
            {
                s.GetComponent<Animator>().SetTrigger("Switch");
            }

            foreach(TreadmillEffector playerTreadmill in playerTreadmills)
            {
                playerTreadmill.ChangeDirection();
            }

            for (int i = 0; i < treadMillsSprites.Length; i++)
            {
                treadMillsSprites[i].flipX = !treadMillsSprites[i].flipX;
            }

            for(int j = 0; j < treadMillsBaseAnimators.Length; j++)
            {
                treadMillsBaseAnimators[j].SetBool("isRight", !treadMillsBaseAnimators[j].GetBool("isRight"));
            }
        }

        // Clears the tint, as InteractableObject.Start would.
        Deselect();
    }

    public override void Interact(PlayerInteractions player)
    {
        if (IsDisabled)
            return;

        // Online, the RPC goes AllViaServer, so the caller flips together with everyone else
        // instead of flipping locally first.
        if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
            ChangeDirection();
        else
            PhotonView.RPC("ChangeDirection", PhotonTargets.AllViaServer);
    }
    [PunRPC]
    public void ChangeDirection()
    {
        if (IsDisabled)
            return;

        AudioManager.Instance.PlayEvent("Treadmill_Switch_Lever", gameObject);

        // Every step is a toggle, so two calls cancel out; each client must get every call exactly
        // once for the clients to stay matched.
        foreach (AreaEffector2D treadmill in treadmills)
        {
            treadmill.forceMagnitude *= -1;
        }
        
        foreach(Animator s in switches)
        {
            s.GetComponent<Animator>().SetTrigger("Switch");
        }

        foreach (TreadmillEffector effector in playerTreadmills)
        {
            effector.ChangeDirection();
        }

        for (int i = 0; i < treadMillsSprites.Length; i++)
        {
            treadMillsSprites[i].flipX = !treadMillsSprites[i].flipX;
        }
        
        for (int i = 0; i < treadMillsBaseAnimators.Length; i++)
        {
            treadMillsBaseAnimators[i].SetBool("isRight", !treadMillsBaseAnimators[i].GetBool("isRight"));
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if(other.GetComponent<PlayerInteractions>())
        {
            var player = other.GetComponent<PlayerInteractions>();
            // Checking on every physics step lets a player who picks something up, or a lever that
            // gets disabled, drop the interaction without leaving the trigger.
            if (IsDisabled)
            {
                player.RemoveInteractivity(this);
                return;
            }
            if(player.IsCarrying)
            {
                player.RemoveInteractivity(this);
                return;
            }
            
            player.CheckInteractivity(this);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.GetComponent<PlayerInteractions>())
        {
            var player = other.GetComponent<PlayerInteractions>();
            player.RemoveInteractivity(this);
            Deselect();
        }
    }
}
