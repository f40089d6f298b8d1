/*
 * Animator state behaviour that forces canMove to false on the Animator's Entity when the state
 * starts and on every frame it stays active. This keeps movement blocked even if something
 * re-enables it during the state.
 */
using UnityEngine;

public class PreventMovement : StateMachineBehaviour
{
    Entity e;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var e = animator.GetComponent<Entity>();

        if (e && e.canMove)
        {
            e.canMove = false;
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var e = animator.GetComponent<Entity>();

        if (e && e.canMove)
        {
            e.canMove = false;
        }
    }
}
