/*
 * Animator state behaviour that sets canMove back to true on the Entity beside the Animator when
 * the state starts and on every frame it stays active.
 */
using UnityEngine;

public class AllowMovement : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		var e = animator.GetComponent<Entity>();
		
		if(e && !e.canMove)
		{
			e.canMove = true;
		}
	}
	
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		var e = animator.GetComponent<Entity>();
		
		if(e && !e.canMove)
		{
			e.canMove = true;
		}
	}
}
