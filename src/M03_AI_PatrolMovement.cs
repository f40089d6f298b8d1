using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class M03_AI_PatrolMovement : IMovement{

	public Transform currentTarget;
	
	public List<Transform> waypoints = new List<Transform>();

	public List<float> deadzones = new List<float>();
	// Path should NOT be null
	public bool hasPath;
	//True = forward, False = Backward
	public bool direction = false;
	// Are we forcing a loop on the AI? Turn off for pedestrians
	public bool looping = true;

	// If an AI is above this distance, we increase the speed they move
	public float runDistanceThreshold = 500.0f;

	// Thies will impact how fast/slow we turn
	public float slowDownThreshold = 5.0f;
	public float maxTurnAngle = 90.0f;

	public float deadzone = 2.5f;
	public float waitTime = 0.0f;
	private float timer = 0.0f;

    public bool slowDownClose = false;

	public float horizontalOffset = 5.0f;

	private Vector3 moveDirection = Vector3.zero;

    private float prevDir = 0;

	// Behavior for Moving Pedestrians, cyclists, or AI Driven vehicles
	public void Move(Entity e){

        float actSpeed = 0;
		if(hasPath){
			// Find closest waypoint if we don't have one already, reset speed to 0
			if (currentTarget == null) {
                actSpeed = 0f;
				// Returns null when the list is empty or every waypoint is 9999 units or more
				// away.
				currentTarget = FindClosestWaypoint (e.transform.position, waypoints);
			}

			// It's still possible that we failed to find a waypoint...
			if (currentTarget) {

				// Visually debug the ringed path
				DrawRing (30, currentTarget.position + currentTarget.right * horizontalOffset, deadzone);

				// Check to see if we are close enough to this point
				// Neglect Y
				Vector3 posOffset = currentTarget.position + currentTarget.right * horizontalOffset - e.transform.position;
				// Only horizontal distance counts, so a waypoint above or below the NPC can still
				// be reached.
				posOffset.y = 0.0f;

				// Should we move to the next Waypoint?
				if (posOffset.magnitude <= deadzone) {
					// Stop and wait at waypoint
                    actSpeed = 0f;
					// The wait timer only counts down while inside the deadzone; each new target
					// reloads it with waitTime.
					timer -= Time.deltaTime;
					if (timer <= 0) {
						Transform t = FindNextWaypoint (currentTarget, waypoints, direction, looping);
						// There are no more waypoints to head towards
						if (t == currentTarget) {
							// FindNextWaypoint hands back the current point at either end of a
							// path that does not loop, or when the next slot is null, which ends
							// the path.
							hasPath = false;
						} else {
							currentTarget = t;
						}
					}
				} else {
					// Get Direction and Angle to target
					// Offset has the Direction Vector here
					float angleToTarget = Vector3.Angle (Vector3.forward, posOffset);

					float angleRad = angleToTarget * Mathf.Deg2Rad;
					// Angle returns 0..180 without a side, so the cross product's y sign says
					// whether the target is to the left or right.
					float sign = (Vector3.Cross (Vector3.forward, posOffset).y > 0.0f) ? 1 : -1;

					Vector3 dir = eMath.DirectionFromAngle (angleRad * sign);

					// The NPC's foward vector is rotated towards our direction
					Vector3 fwd = e.transform.forward;
                    // Turn rate is Agility.maxValue degrees per second; the large magnitude limit
                    // leaves the length of the vector unchanged.
                    Vector3 result = Vector3.RotateTowards(fwd, dir, e.Agility.maxValue * Mathf.Deg2Rad * Time.deltaTime, 1000.0f);

                    // What is the angle of change between our current direction and the time we reach the target direction
                    float changeAngle = Vector3.Angle(fwd, dir);

                    // How much can we turn this frame?
                    float turnAngle = (changeAngle / (e.Agility.maxValue/2)) * sign;

                    e.direction = Mathf.Lerp(prevDir, turnAngle, Time.deltaTime);
                    e.anim.SetFloat("Direction", e.direction);
                    prevDir = e.direction;

					// Percent of maximum speed we should be traveling
					float speedPercent = Mathf.Clamp01 (posOffset.magnitude / slowDownThreshold);
					// Walks at up to half speed, scaled down linearly inside slowDownThreshold,
					// e.g. 2.5 units away with threshold 5 gives a quarter of max speed.
					actSpeed = e.Speed.maxValue / 2.0f * speedPercent;

					// Much Faster, so run there
					if (posOffset.magnitude > runDistanceThreshold) {
						actSpeed = e.Speed.maxValue;
					}

					// Change direction ONLY of we are going fast enough 
					if (actSpeed > 0.05f) {
						// Turning is held back at very low speed so an NPC standing at a point
						// does not spin on the spot.
						e.transform.forward = result;
					}
				}
			}
		} else {
            actSpeed = 0;
			moveDirection = Vector3.zero;
		}

        // A fixed factor of 0.5 per frame, not scaled by time, so speed halves the gap to its
        // target every frame whatever the frame rate.
        e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, actSpeed, 0.5f);
		if(e.ccont.isGrounded){
			// On the ground the NPC always moves along its own forward axis; only the facing
			// changes, and the vertical part resets.
			moveDirection = Vector3.forward;
			moveDirection = e.transform.TransformDirection (moveDirection);
			moveDirection.Normalize ();
			moveDirection *= e.Speed.currentValue;
		} else {
			// In the air the last horizontal velocity is kept and gravity builds up frame by
			// frame.
			moveDirection.y += e.LocalGravity * Time.deltaTime;
		}

		e.ccont.Move (moveDirection * Time.deltaTime);
	}

	private void DrawRing(int segments, Vector3 target, float deadzone){
	}

	// Find the Next Waypoint, given a direction we want to head.
	// True: Head Forward   False: Head Backward
	// Also considers whether or not we can loop through the end
	private Transform FindNextWaypoint(Transform currentWaypoint, List<Transform> waypoints, bool direction, bool looping){
		Transform nextWaypoint = currentWaypoint;
		int index = waypoints.IndexOf (currentWaypoint);
		int dir = 0; 
		if (direction) {
			dir = 1;
		} else {
			dir = -1;
		}

		int indexNext = 0;
		if (looping) {
			// With looping the index wraps, e.g. stepping back from 0 in a list of 5 gives 4.
			indexNext = eMath.mod (index + dir, waypoints.Count);
		} else {
			// Without looping the index is clamped to the list, so an end gives the same waypoint back.
			indexNext = Mathf.Clamp (index + dir, 0, waypoints.Count - 1);
		}

		if (waypoints [indexNext] != null) {
			nextWaypoint = waypoints [indexNext];
		} else {
			nextWaypoint = currentWaypoint;
		}
		// The deadzone set for the waypoint headed to, where the path has one.
		if (indexNext < deadzones.Count) {
			deadzone = deadzones [indexNext];
		}
		// Shows the marker one ahead of the new target and hides the one two behind it, both
		// clamped to the list ends.
		waypoints [Mathf.Min (waypoints.Count - 1, indexNext + 1)].gameObject.GetComponent<MeshRenderer> ().enabled = true;
		waypoints [Mathf.Max (0, indexNext - 2)].gameObject.GetComponent<MeshRenderer> ().enabled = false;

		timer = waitTime;
        // The objective arrow always follows the chosen waypoint, so every patrol that advances
        // moves it.
        ObjectiveArrow.instance.target = nextWaypoint;
		return nextWaypoint;
	}


	// Find the closest Waypoint
	private Transform FindClosestWaypoint(Vector3 pos, List<Transform> waypoints){
		float dist = 9999;
		Transform closestTransform = null;
		for (int i = 0; i < waypoints.Count; i++) {
			Vector3 offset = waypoints [i].position - pos;
			if (offset.magnitude < dist) {
				dist = offset.magnitude;
				closestTransform = waypoints[i];
			}
		}
		timer = waitTime;
		return closestTransform;
	}

	public void SetWaypoint(Transform t){
		waypoints.Clear ();
		currentTarget = null;
		// A transform with children is rejected and leaves the list empty, with hasPath unchanged.
		if (t.childCount <= 0) {
			waypoints.Add (t);
			hasPath = true;
			timer = waitTime;
		}
	}

	public void SetWaypoints(Transform[] t){
		waypoints.Clear ();
		currentTarget = null;
		for (int i = 0; i < t.Length; i++) {
			waypoints.Add (t [i]);
		}
		hasPath = true;
		timer = waitTime;
	}

	public void SetWaypoints(Transform parent, float[] f){
		waypoints.Clear ();
		currentTarget = null;
		deadzones.Clear ();
		if (parent.childCount > 0) {
			for (int i = 0; i < parent.childCount; i++) {
				waypoints.Add (parent.GetChild (i));
				if (i < f.Length) {
					// One deadzone is added per child that f has an entry for; an empty array adds
					// none.
					deadzones.Add (f [i]);
				}
			}
			hasPath = true;
			timer = waitTime;
		}
	}

	public void SetWaypoints(Transform parent){
		waypoints.Clear ();
		currentTarget = null;
		if (parent.childCount > 0) {
			for (int i = 0; i < parent.childCount; i++) {
				waypoints.Add (parent.GetChild (i));
			}
			hasPath = true;
			timer = waitTime;
		}
	}

	public Vector3 GetMovementVector(){
		return Vector3.zero;
	}
}
