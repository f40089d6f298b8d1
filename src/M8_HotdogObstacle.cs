/*
 * On its first activation, sets the vendor's PurseStolen flag and eases the obstacle from
 * startPoint to endPoint over duration seconds. Reset stops the motion, clears the flag and puts
 * the obstacle back at the start.
 */
using UnityEngine;
using System.Collections;

public class M8_HotdogObstacle : M8Obstacle {

	public GameObject obstacle;
	public Animator vendor;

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
		vendor.SetBool("PurseStolen", false);
		obstacle.transform.position = startPoint.position;
		triggered = false;
	}

	void Move (){
		// The Easing instance is created lazily, on the first move.
		if (easing == null){ easing = new Easing(); }
		vendor.SetBool("PurseStolen", true);
		StartCoroutine(move(duration));
	}

	IEnumerator move(float duration){
		float timer = 0.0f;

		while (timer < duration){
			timer += Time.deltaTime;
			// The easing maps elapsed time to a progress of 0 to 1 over duration.
			float time = easing.Ease(easingMode, timer, 0f, 1f, duration);
			obstacle.transform.position = Vector3.Lerp(startPoint.position, endPoint.position, time);
			yield return null;
		}

		// Snaps to the end, since the last frame's timer can overshoot duration.
		obstacle.transform.position = endPoint.position;
	}
}
