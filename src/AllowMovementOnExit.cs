/*
 * Restores canMove on the Animator's Entity once the animator leaves the state this behaviour is
 * attached to.
 */
using UnityEngine;

public class AllowMovementOnExit : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		var e = animator.GetComponent<Entity>();
		
		if(e && !e.canMove)
		{
			e.canMove = true;
		}
	}
}
