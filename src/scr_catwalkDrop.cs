/*
 * On the current character's first trigger entry, lerps target from its Awake position by
 * dropTarget along world up over dropRate seconds; negative values lower it. OnEnable puts it back
 * and re-arms.
 */
using UnityEngine;
using System.Collections;

public class scr_catwalkDrop : MonoBehaviour {

	public Transform target;
	public float dropTarget;
	public float dropRate;
	bool triggered = false;
	Vector3 startPosition;

	// Use this for initialization
	void Awake () {
		startPosition = target.position;
	}
	void OnEnable(){
		triggered = false;
		target.position = startPosition;
	}

	void OnTriggerEnter(Collider col){
		if(col.gameObject == GMRewrite.currentCharacter.gameObject && !triggered){
			Move();
		}
	}

	void Move(){
		triggered = true;
		StartCoroutine(move());
	}
	IEnumerator move(){
		
		float t = 0;
		while(t < 1){
			t += Time.deltaTime * (1/dropRate);
			target.transform.position = Vector3.Lerp(startPosition, startPosition + Vector3.up * dropTarget, t);
			
			yield return null;
		}
		// Snaps to the exact end, since the final frame's t can pass 1.
		target.transform.position = startPosition + Vector3.up * dropTarget;
		
		yield return null;
	}
}
