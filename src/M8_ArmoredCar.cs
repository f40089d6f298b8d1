/*
 * An obstacle that, on its first activation, shows a vehicle and drives it along a spline for a
 * fixed duration while setting the animator's Speed parameter. Reset puts it back at the spline
 * start and restores its active state.
 */
using UnityEngine;
using System.Collections;

public class M8_ArmoredCar : M8Obstacle {

	public GameObject obstacle;
	public Animator vehicle;
	public BezierSpline path;
	public float duration = 5f;
	public bool startDisabled = false;
	public bool disableWhenFinished = false;
	/// <summary>
	/// Blocks repeated activations until Reset clears it.
	/// </summary>
	bool triggered = false;
	public override void Activate() {
		if (!triggered) {
			Move();
			triggered = true;
		}
	}

	public override void Reset() {
		base.Reset();
		if (startDisabled) {
			obstacle.SetActive(false);
		} else {
			obstacle.SetActive(true);
		}
		vehicle.SetFloat("Speed", 0f);
		obstacle.transform.position = path.GetPoint(0f);
		// The forward axis is set to the cross of the path direction and down, which is horizontal
		// and at right angles to the direction of travel.
		obstacle.transform.rotation = Quaternion.LookRotation(Vector3.Cross(path.GetDirection(0f), -Vector3.up),  Vector3.up);
		triggered = false;
	}
	void Move() {
		obstacle.SetActive(true);
		vehicle.SetFloat("Speed", 2f);
		StartCoroutine(move(duration));
	}

	IEnumerator move(float duration) {
		float time = 0f;
		while (time < duration) {
			time += Time.deltaTime;
			// On the last frame normTime can pass 1, and GetPoint then clamps it to the end of the
			// spline.
			float normTime = time / duration;
			obstacle.transform.position = path.GetPoint(normTime);
			obstacle.transform.rotation = Quaternion.LookRotation(Vector3.Cross(path.GetDirection(normTime), -Vector3.up), Vector3.up);
			yield return null;
		}
		obstacle.transform.position = path.GetPoint(1f);
		obstacle.transform.rotation = Quaternion.LookRotation(Vector3.Cross(path.GetDirection(1f), -Vector3.up), Vector3.up);
		vehicle.SetFloat("Speed", 0f);
		if (disableWhenFinished) {
			obstacle.SetActive(false);
		}
	}
}
