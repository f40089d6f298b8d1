/*
 * Steers an entity along a Bezier track each frame. Device tilt sets a sideways offset of up to 15
 * units from the track point nearest a spot 15 units ahead, and the entity turns toward that
 * offset point. Track time may not rise above the previous frame's value, so progress runs one way
 * along the spline. If the entity barely moves for over five seconds while allowed to move, it is
 * put back on the track. Move must run once per frame, since it stores the position and time that
 * the next call compares against.
 */
using UnityEngine;

public class M8TrackMovement : MovementBase {
	
	private BezierSpline track;
	/// <summary>
	/// Starting at 1 lets the first frame accept any closest time up to 1.
	/// </summary>
	public float previousTime = 1.0f;
	public float time = 0.0f;
	private Vector3 moveDirection = Vector3.zero;
	private float targetOffset = 0.0f;
	
	private Vector3 previousPosition;
	private float stuckTimer = 0.0f;
	private float stuckTimeMax = 5.0f;
	private float stuckThreshold = 0.125f;
	
	private float angle = 0.0f;

	public M8TrackMovement(BezierSpline track){
		this.track = track;
	}
	
	public override void Move(Entity e){
		bool busyPose = e.anim.GetBool("Laying") || e.anim.GetBool("Sniff") || e.anim.GetBool("Sitting");

		// A tilt of 0.33 saturates steering; e.g. acceleration.x of -0.165 gives steering 0.5 and
		// an offset of 7.5.
		float steering = Mathf.Clamp(-Input.acceleration.x/0.33f, -1f, 1f);
		targetOffset = steering * 15f;
		targetOffset = Mathf.Clamp (targetOffset, -15f, 15f);
		
		Vector3 targetPosition = e.transform.position + e.transform.forward * 15.0f;
		M8TrackMovement.DrawDebugSphere(targetPosition, 2f, Color.blue);
		
		float time = track.ClosestTimeOnBezier(targetPosition);
		// A time above last frame's counts as going backwards and is held at the previous time.
		if (time > previousTime){
			Debug.Log ("Moving Backwards");
			time = previousTime;
		}
		
		Vector3 spherePosition = track.GetPoint(time);

		Vector3 dir = e.transform.position - previousPosition;
		// Moving under 0.125 units since the last frame while canMove counts toward the stuck
		// timer; any larger move resets it.
		if (-stuckThreshold < dir.magnitude && dir.magnitude < stuckThreshold && e.canMove){
			Debug.Log ("Stuck");
			stuckTimer += Time.deltaTime;
		}
		else {
			stuckTimer = 0.0f;
		}

		if (stuckTimer > stuckTimeMax){
			e.transform.position = spherePosition;
			// The entity is turned to face against the spline direction, flattened so it stays
			// upright.
			Vector3 d = -track.GetDirection(time);
			d.y = 0;
			e.transform.rotation = Quaternion.LookRotation(d.normalized);
			stuckTimer = 0.0f;
		}

		
		M8TrackMovement.DrawDebugSphere(spherePosition, 2f, Color.red);
		
		Vector3 v = track.GetDirection(time);
		// Crossing with up gives a horizontal perpendicular, and side flips it by where the entity
		// faces, so the tilt offset is taken relative to the entity's own heading.
		v = Vector3.Cross(v, Vector3.up);
		int side = Vector3.Cross(v, e.transform.forward).y > 0 ? 1 : -1;
		Vector3 finalPos = spherePosition + (v*targetOffset * side);
		M8TrackMovement.DrawDebugSphere(finalPos, 2f, Color.green);
		
		Vector3 finalDir = finalPos - e.transform.position;
		Debug.DrawRay(e.transform.position, finalDir);
		float orientation = Vector3.Cross(finalDir, e.transform.forward).y > 0 ? -1f : 1f;
		float angleDif = Vector3.Angle(finalDir, e.transform.forward);
		// The turn rate is proportional to the angle error, capped at Agility.maxValue; e.g. with
		// a max of 90, a 45 degree error gives 45 and a 120 degree error gives 90, then the lerp
		// halves the gap each frame.
		float rotAmount = (Mathf.Clamp01(angleDif/e.Agility.maxValue)*(orientation)*e.Agility.maxValue);
		angle = Mathf.Lerp(angle, rotAmount, 0.5f);

		if (e.canMove){
			if (e.Speed.currentValue > 0.01f){
				// This checks the speed left from the previous frame, because speed is only set to
				// max on the next line.
				e.transform.RotateAround(e.transform.position, Vector3.up, angle*Time.deltaTime);
			}
			e.Speed.currentValue = e.Speed.maxValue;
		}
		else {
			e.Speed.currentValue = 0f;
		}
		
		if (e.ccont.isGrounded){
			moveDirection = e.transform.forward;
			moveDirection *= e.Speed.currentValue;
			
			if (e.jumping){
				if (!busyPose){
					e.anim.SetTrigger("Jump");
					moveDirection.y = e.Jump.maxValue;
				}
				e.jumping = false;
			}
			else {
				// On the ground without a jump, y is set to LocalGravity so the controller keeps
				// pressing down.
				moveDirection.y = e.LocalGravity;
			}
		}
		else {
			moveDirection.y += e.LocalGravity * Time.deltaTime;
		}
		
		if (moveDirection.y >= 0){
			e.inAir = true;
		}
		else {
			// While falling, the entity counts as in the air unless a downward ray of stepOffset
			// length hits something; the mask keeps every layer except GroundLayerCheck.
			e.inAir = !Physics.Raycast(new Ray(e.transform.position, Vector3.down), e.ccont.stepOffset, ~(1 << (int)e.GroundLayerCheck));
		}
		
		previousPosition = e.transform.position;
		
		previousTime = time;
		
		e.ccont.Move(moveDirection * Time.deltaTime);
	}
	
	public override Vector3 GetMovementVector (){
		return moveDirection;
	}
	
	/// <summary>
	/// Draws three 12-segment circles, 30 degrees apart, in planes rotated from forward to forward,
	/// up and up+right, as debug lines only.
	/// </summary>
	public static void DrawDebugSphere (Vector3 position, float radius, Color c){
		for (int i=0; i<3; ++i){
			Vector3 v = Vector3.zero;
			
			switch (i){
			case 0:
				v = Vector3.forward;
				break;
			case 1:
				v = Vector3.up;
				break;
			case 2:
				v = Vector3.up+Vector3.right;
				break;
			}
			
			float angle = 0*Mathf.Deg2Rad;
			float x = Mathf.Sin(angle);
			float y = Mathf.Cos(angle);
			
			Quaternion q = Quaternion.FromToRotation(Vector3.forward, v);
			
			Vector3 lastPos = position + q * new Vector3(x, 0, y)*radius;
			for (int j=0; j<=12; ++j){
				angle = j*30*Mathf.Deg2Rad;
				x = Mathf.Sin(angle);
				y = Mathf.Cos(angle);
				
				Vector3 nextPos = position + q * new Vector3(x, 0, y)*radius;
				UnityEngine.Debug.DrawLine(lastPos, nextPos, c);
				
				lastPos = nextPos;
			}
		}
	}
}
