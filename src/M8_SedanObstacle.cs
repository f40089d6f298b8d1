/*
 * On its first activation, sets the vehicle animator's Speed to 2 and eases the obstacle from
 * startPoint to endPoint over duration seconds, then sets Speed back to 0 on arrival. Reset stops
 * the coroutine, sets Speed to zero and returns the obstacle to the start.
 */
using UnityEngine;
using System.Collections;

public class M8_SedanObstacle : M8Obstacle {

	public GameObject obstacle;
	public Animator vehicle;

	public Transform startPoint;
	public Transform endPoint;

	public Easing.Equations easingMode;
	public float duration = 5.0f;
	private Easing easing;

	private bool triggered = false;

	public override void Activate (){
		if (!triggered){
			Move ();
			triggered = true;
		}
	}

	public override void Reset (){
		base.Reset ();
		vehicle.SetFloat("Speed", 0f);
		obstacle.transform.position = startPoint.position;
		triggered = false;
	}

	void Move (){
		// The Easing instance is created lazily, on the first move.
		if (easing == null){ easing = new Easing(); }
		vehicle.SetFloat("Speed", 2f);
		StartCoroutine(move(duration));
	}

	IEnumerator move(float duration){
		float timer = 0.0f;

		while (timer < duration){
			timer += Time.deltaTime;
			// The eased progress runs from 0 to 1 as timer reaches duration.
			float time = easing.Ease(easingMode, timer, 0f, 1f, duration);
			obstacle.transform.position = Vector3.Lerp(startPoint.position, endPoint.position, time);
			yield return null;
		}

		// Snaps to the end in case the timer overshot, then stops the drive animation.
		obstacle.transform.position = endPoint.position;
		vehicle.SetFloat("Speed", 0f);
	}
}
