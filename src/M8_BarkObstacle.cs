using UnityEngine;

/// <summary>
/// An obstacle that, when activated once, makes an enemy chase the current mission's player; Reset
/// puts the enemy back at its start point with a fresh patrol and turns the colliders back on.
/// </summary>
public class M8_BarkObstacle : M8Obstacle {
	public Entity enemy;
	public Transform initialPoint;
	public M8_EndMission HitCollider;
	public Collider BarkCollider;
	bool triggered = false;

	public override void Activate() {
		if (!triggered) {
			triggered = true;
			Chase();
		}
	}

	private void Chase() {
		AI_PatrolMovement aip = MovementBase.CreatePatrol();
		aip.runDistanceThreshold = 0f;
		aip.horizontalOffset = 0f;
		aip.direction = true;
		aip.baseWaitTime = 0f;
		aip.slowDownClose = false;
		aip.slowDownTurn = false;
		// Each time the waypoint is reached it is set back to the player, so the chase keeps
		// going.
		aip.actionOnPoint.AddListener(() => {
			aip.SetWaypoint(GMRewrite.currentMission.Player.transform);
		});
		aip.SetWaypoint(GMRewrite.currentMission.Player.transform);
		enemy.SetMovement(aip);
		enemy.canMove = true;
	}

	public override void Reset() {
		base.Reset();
		triggered = false;
		enemy.transform.position = initialPoint.position;
		enemy.transform.rotation = initialPoint.rotation;
		// A new default patrol replaces the chase movement that was set up in Chase.
		enemy.SetMovement(MovementBase.CreatePatrol());
		HitCollider.gameObject.SetActive(true);
		BarkCollider.enabled = true;
	}
}
