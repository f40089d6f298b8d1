/*
 * Moves an entity each frame from joystick input, aimed along the camera's yaw. Forward stick
 * input sets a target speed, and the entity turns to face the camera heading while it is moving. A
 * CharacterController step is then built from the stick's x and y. The vertical part is kept in
 * moveDirection between calls, so a jump sets it on the ground and gravity adds to it in the air.
 */
using UnityEngine;

public class FirstPersonMovement : MovementBase
{
	Vector3 moveDirection;
	float angle;

	public override void Move(Entity e)
	{
		var v = InputController.instance.Joystick.GetPadDirection();

		float currentSpeed = 0f;
		if (v.z > 0.05f)
		{
			// Forward input above 0.05 scales 75% of max speed; e.g. max 8 with v.z 0.5 gives 3.
			// Sprinting replaces this with max plus sprint max, whatever the stick amount.
			currentSpeed = e.Speed.maxValue * 0.75f * v.z;
			if (e.sprinting)
			{
				currentSpeed = e.Speed.maxValue + e.Sprint.maxValue;
			}
		}
		else
		{
			currentSpeed = 0f;
		}

		var camRot = CameraRewrite.instance.transform.rotation.eulerAngles.y;
		angle = camRot;

		var sin = Mathf.Sin(angle * Mathf.Deg2Rad);
		var cos = Mathf.Cos(angle * Mathf.Deg2Rad);
		var cameraForward = new Vector3(sin, 0, cos);

		// rotate character to where they're heading
		if (e.Speed.currentValue >= 0.05f || e.Speed.currentValue <= -0.05f)
		{
			e.transform.forward = cameraForward;
		}
		// A fixed halfway lerp per call, so speed closes half the remaining gap each frame
		// regardless of frame time.
		e.Speed.currentValue = Mathf.Lerp(
			e.Speed.currentValue,
			currentSpeed,
			0.5f);

		if (e.ccont.isGrounded)
		{
			moveDirection = new Vector3(v.x, 0, v.y);
			moveDirection = e.transform.TransformDirection(moveDirection);
			moveDirection *= e.Speed.currentValue;
			if (e.jumping)
			{
				moveDirection.y = e.Jump.maxValue;
				e.jumping = false;
			}
		}
		else
		{
			// In the air the previous y is kept, so gravity accumulates frame after frame instead
			// of being reset.
			moveDirection = new Vector3(
				v.x * e.Speed.currentValue, moveDirection.y, v.y * e.Speed.currentValue);
			moveDirection = e.transform.TransformDirection(moveDirection);
			moveDirection.y += e.LocalGravity * Time.deltaTime;
		}

		if (e.canMove)
			e.ccont.Move(moveDirection * Time.deltaTime);
	}

	public override Vector3 GetMovementVector()
	{
		return moveDirection;
	}
}
