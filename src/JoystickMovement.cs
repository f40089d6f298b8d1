/*
 * Steers an entity tank-style: the stick's angle from up decides whether it drives forward, backs
 * up slowly or stops, and how hard it turns. The entity is rotated about its own up axis and then
 * moved along its own forward axis through its CharacterController. Animator bools for laying,
 * sniffing and sitting slow it down and block jumping, and walking and running flags follow v.z.
 * The vertical component persists in moveDirection across calls, and inAir is derived from it plus
 * a downward raycast.
 */
using System;
using UnityEngine;

[System.Serializable]
public class JoystickMovement : MovementBase {
	Vector3 moveDirection;
	float angle;

	public override void Move(Entity e)
	{
		float currentSpeed = 0f;

		bool noMove = e.anim.GetBool("Laying") || e.anim.GetBool("Sniff") || e.anim.GetBool("Sitting");

		var inputController = InputController.instance;
		if (!inputController)
			return;
		var v = inputController.Joystick.GetPadDirection();
		
		float dir;
		if (v == Vector3.zero)
			dir = 0f;
		else
			dir = Vector2.Angle(Vector2.up, v);

		// dir lies in 0..180 degrees, so dir_01 runs 0..1.
		float dir_01 = dir / 180f;

		float turnSide = Vector3.Cross(Vector3.up, v).z > 0 ? -1f : 1f;
		// This reduces to Sign(0.75 - dir_01): +1 while the stick is less than 135 degrees from
		// up, -1 beyond. E.g. dir 90 gives 0.25 and so +1, while dir 170 gives about -0.19 and so
		// -1. Mathf.Sign(0) returns 1.
		float sign = Mathf.Sign(0.5f + -1f * ((dir_01 % 1f) - 0.25f));
		if (sign > 0.05f )
		{
			currentSpeed = e.Speed.maxValue * sign * v.z;
			
			if (v.z < 0.5f)
			{
				e.walking = false;
				e.running = false;
			}
			if (0.5f < v.z && v.z < 1f)
			{
				e.walking = true;
				e.anim.SetBool("Sitting", false);
			}
			if (v.z >= 1f)
			{
				e.running = true;
				e.anim.SetBool("Sitting", false);
			}

			if (e.anim.GetBool("Laying") || e.anim.GetBool("Sniff"))
			{
				// Laying or sniffing cuts forward speed to a seventh of max, scaled by v.z.
				currentSpeed = (e.Speed.maxValue / 7f) * v.z;
			}
			else if (e.sprinting)
			{
				currentSpeed = e.Speed.maxValue + e.Sprint.maxValue;
			}
		}
		else if (sign < -0.05f)
		{
			// Reversing: sign is -1, so speed is negative at a seventh of max, and laying stops it
			// entirely.
			currentSpeed = (e.Speed.maxValue / 7f) * (sign * v.z);
			e.walking = false;
			e.running = false;
			if (e.anim.GetBool("Laying"))
			{
				currentSpeed = 0f;
			}
		}
		else
		{
			currentSpeed = 0f;
			e.walking = false;
			e.running = false;
		}
		
		// Turn strength rises linearly to 1 at 135 degrees off up. E.g. dir 45 gives 0.25/0.75,
		// one third of Agility max, as the target turn rate in degrees per second, eased halfway
		// each call.
		float turnAmount = Mathf.Clamp(dir_01, 0, 0.75f) / 0.75f;
		angle = Mathf.Lerp(
			angle,
			e.Agility.maxValue * turnAmount * turnSide * v.z,
			0.5f);
		
		// rotate the character around itself
		if (e.canMove)
		{
			if (sign > 0f)
			{
				// direction stores the turn rate as a fraction of Agility max.
				e.direction = angle / e.Agility.maxValue;
				e.transform.RotateAround(e.transform.position, Vector3.up, angle * Time.deltaTime);
			}

			e.Speed.currentValue = Mathf.Lerp(
			e.Speed.currentValue,
			currentSpeed,
			0.5f);
		}
		else
		{
			e.Speed.currentValue = 0f;
		}

		if (e.ccont.isGrounded)
		{
			moveDirection = Vector3.forward;
			moveDirection = e.transform.TransformDirection(moveDirection);
			moveDirection *= e.Speed.currentValue;

			if (e.canMove)
			{
				if (e.jumping)
				{
					//Play jump animation
					if (!noMove)
					{
						e.anim.SetTrigger("Jump");
						moveDirection.y = e.Jump.maxValue;
					}
					e.jumping = false;
				}
				else
				{
					// On the ground y is reset to LocalGravity each frame rather than accumulated,
					// so it only builds up after leaving the ground.
					moveDirection.y = e.LocalGravity;
				}
			}
			else
			{
				moveDirection.y = e.LocalGravity;
			}
		}
		else
		{
			moveDirection.y += e.LocalGravity * Time.deltaTime;
		}

		if (moveDirection.y >= 0f)
		{
			e.inAir = true;
		}
		else
		{
			// With y below zero, the entity counts as airborne only when a downward ray of
			// stepOffset length hits nothing outside the GroundLayerCheck layer.
			e.inAir = !Physics.Raycast(new Ray(e.transform.position, Vector3.down), e.ccont.stepOffset, ~(1 << (int)e.GroundLayerCheck));
		}

		e.ccont.Move(moveDirection * Time.deltaTime);
	}

	public override Vector3 GetMovementVector()
	{
		return moveDirection;
	}
}
