/*
 * Creates one M8TrackMovement on spline b at start and reassigns it to entity e on any frame where
 * e holds a different movement.
 */
using UnityEngine;

public class DEBUG_InstantTransmission : MonoBehaviour {
	public Entity e;
	public BezierSpline b;

	MovementBase movement;
	void Start() {
		print("set");
		movement = new M8TrackMovement(b);
	}
	void Update() {
		if (e.movement != movement) {
			e.SetMovement(movement);
		}
	}
}
