/*
 * Lets the animation move the character's transform only while this animator state is active,
 * turning root motion on at entry and off at exit.
 */
using UnityEngine;

public class ToggleRootMotion : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.applyRootMotion = true;
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.applyRootMotion = false;
	}
}
