/*
 * Holds an entity in place. Each Move call halves its speed toward zero and, with gravity on,
 * builds up falling velocity while airborne.
 */
using UnityEngine;

public class AI_IdleMovement : MovementBase {
	
	private Vector3 moveDirection = Vector3.zero;
	
	public bool gravity = true;

	public AI_IdleMovement() : this(true) { }
	public AI_IdleMovement(bool gravityOn) {
		gravity = gravityOn;
	}
	
	public override void Move(Entity e) {



		// A Lerp with t = 0.5 halves the speed on every call, so 8 becomes 4 and then 2.
		e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, 0.0f, 0.5f);

		// move the character
		if (gravity) {
			if (e.ccont.isGrounded) {
				moveDirection *= e.Speed.currentValue;
			} else {
				moveDirection.y += e.LocalGravity * Time.deltaTime;
			}
		}


		if (e.ccont.enabled) {
			e.ccont.Move(moveDirection * Time.deltaTime);
		}
	}

	public override Vector3 GetMovementVector () { return Vector3.zero; }

}
