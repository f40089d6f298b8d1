/*
 * On the current character's first trigger entry, rotates pivotPoint from its Awake rotation to
 * Euler (0, 0, 22.5) over dropRate seconds; OnEnable resets the rotation and re-arms.
 */
using UnityEngine;
using System.Collections;

public class scr_CatwalkPivot : MonoBehaviour {
	public float dropRate;
	public Transform pivotPoint;
	bool triggered = false;
	Vector3 startEuler;
	Vector3 endEuler = new Vector3(0, 0, 22.5f);
	// Use this for initialization
	void Awake () {
		startEuler = pivotPoint.localEulerAngles;
	}
	void OnEnable(){
		triggered = false;
		pivotPoint.localRotation = Quaternion.Euler(startEuler);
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
		Quaternion origin = Quaternion.Euler(startEuler);
		Quaternion destination = Quaternion.Euler(endEuler);
		
		float t = 0;
		while(t < 1){
			// t gains deltaTime/dropRate per frame: with dropRate 2 it reaches 1 after about two
			// seconds. The last step can overshoot, hence the snap after the loop.
			t += Time.deltaTime * (1/dropRate);
			pivotPoint.localRotation = Quaternion.Slerp(origin, destination, t);
			
			yield return null;
		}
		pivotPoint.localRotation = destination;
		
		yield return null;
	}
}
