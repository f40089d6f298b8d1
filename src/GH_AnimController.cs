/*
 * Plays scripted sequences on four child animators through coroutines, so childAnims needs at
 * least four entries. Each public Play method sets an indexed trigger on animators 2 and 3 and
 * waits for that clip. It then shows animator 1's object, fires one randomly chosen trigger on
 * animators 0 and 1, waits, hides the object again and invokes the callback. Reset sends every
 * animator its default trigger.
 */
using UnityEngine;
using System;
using System.Collections;

public class GH_AnimController : MonoBehaviour
{
	public Animator[] childAnims;
	public string[] _ext = {"MID_NORTH-WEST", "SOUTH_NORTH-EAST", "SOUTH_WEST-NORTH"};
	public string[] _int = {"RUN_0", "RUN_1", "RUN_2"};
	public string _def = "DEFAULT";
	
	public void Reset()
	{
		// Each object is switched on just long enough to take the trigger, then put back to its
		// earlier active state.
		for (int i = 0; i < childAnims.Length; i++) {
			// store state
			bool prevActive = childAnims [i].gameObject.activeSelf;
			
			// setup anim
			childAnims [i].gameObject.SetActive (true);
			childAnims [i].SetTrigger (_def);
			
			// restore state
			childAnims [i].gameObject.SetActive (prevActive);
		}
	}
	public void PlayFirstAnimation(Action act)
	{
		StartCoroutine(First(act));
	}
	
	IEnumerator First(Action act)
	{
		yield return StartCoroutine(PlayDogAnim(0));
		yield return StartCoroutine(RandomBusAnim());
		act.Invoke();
		yield break;
	}

	public void PlaySecondAnimation(Action act)
	{
		StartCoroutine(Second(act));
	}
	
	IEnumerator Second(Action act)
	{
		yield return StartCoroutine(PlayDogAnim(1));
		yield return StartCoroutine(RandomBusAnim());
		act.Invoke();
		yield break;
	}

	public void PlayThirdAnimation(Action act)
	{
		StartCoroutine(Third(act));
	}
	
	IEnumerator Third(Action act)
	{
		yield return StartCoroutine(PlayDogAnim(2));
		yield return StartCoroutine(RandomBusAnim());
		act.Invoke();
		yield break;
	}
	
	IEnumerator PlayDogAnim(int i)
	{
		childAnims[2].SetTrigger(_int[i]);
		childAnims[3].SetTrigger(_int[i]);
		
		// Waiting to the end of the frame lets the triggered state start before its length is
		// read. The wait is length times speed plus 0.2 s, so a 2 s clip at speed 1 waits 2.2 s.
		yield return new WaitForEndOfFrame();
		
		// Get the animator's current state info, then wait for the current animation's length.
		var stateInfo = childAnims[2].GetCurrentAnimatorStateInfo(0);   
    	var length = stateInfo.length * childAnims[2].speed;
		
		yield return new WaitForSeconds(length + 0.2f);
		yield break;
	}

	IEnumerator RandomBusAnim()
	{
		childAnims[1].gameObject.SetActive(true);
		int i = UnityEngine.Random.Range(0, _ext.Length);
		childAnims[0].SetTrigger(_ext[i]);
		childAnims[1].SetTrigger(_ext[i]);
		
		yield return new WaitForEndOfFrame();
		
		var stateInfo = childAnims[0].GetCurrentAnimatorStateInfo(0);   
    	var length = stateInfo.length * childAnims[0].speed;
		
		yield return new WaitForSeconds(length + 0.2f);
		childAnims[1].gameObject.SetActive(false);
		yield break;
	}
}
