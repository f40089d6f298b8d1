/*
 * Places the camera behind orientTarget's yaw at distanceUp and distanceAway from cam.target,
 * smoothed with SmoothDamp, and aims it at the target shifted by targetOffset.
 */
using UnityEngine;

[System.Serializable]
public class ArrowCamMode{

	public Transform orientTarget;

	Vector3 cameraVelocity;
	public float timeToSmooth = (float)0.13;

	public void Follow(ArrowCamRewrite cam){
		Vector3 targetPos = cam.target.position;
		Vector3 offsetDirection;

		offsetDirection = (Vector3.up * cam.targetOffset.y) - (orientTarget.forward*cam.targetOffset.z);

		// Only yaw is used, so pitching orientTarget doesn't tilt the pull-back.
		Vector3 forw = eMath.DirectionFromAngle(orientTarget.rotation.eulerAngles.y * Mathf.Deg2Rad);

		Vector3 targetForce = (Vector3.up * cam.distanceUp) - (forw * cam.distanceAway);
		targetPos = cam.target.position + offsetDirection + targetForce;

		cam.transform.position = Vector3.SmoothDamp(cam.transform.position, targetPos, ref cameraVelocity, timeToSmooth);

		cam.transform.LookAt(cam.target.position + offsetDirection);  

	}
}
