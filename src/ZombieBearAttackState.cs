/*
 * An animator state behaviour that starts the bear's feral attack whenever its animator state
 * exits, through the assigned bear.
 */
using UnityEngine;

public class ZombieBearAttackState : StateMachineBehaviour
{
    public ZombieBear bear;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        // The bear field must be set before the state exits. FeralAttack then deals damage after
        // 0.5 seconds and sets the feral state to Idle.
        bear.Attack.FeralAttack();
    }
}
