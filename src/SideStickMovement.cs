/*
 * Movement for a side-on scheme in which only the stick's x axis drives the character. Move turns
 * the current character to face left or right and sets speed from how far the stick is pushed.
 * While grounded it builds forward velocity and applies a pending jump; while airborne it adds
 * gravity to the kept vertical velocity, then moves the controller. MoveReference is a separate
 * steering variant that turns by stick angle and sets speed from the stick's forward component.
 * GetMovementVector returns the last velocity either method built.
 */
using UnityEngine;

[System.Serializable]
public class SideStickMovement : MovementBase
{
	private Vector3 moveDirection;

	private float angle;

	private float xPreviousAbsolute;

	public float jumpHeight = 20f;

	public override void Move(Entity e)
	{
		Vector3 padDirection = InputController.instance.Joystick.GetPadDirection();
		// Inside the ±0.05 dead zone neither branch runs, so the last facing is kept.
		if (padDirection.x > 0.05)
		{
			GMRewrite.currentCharacter.transform.eulerAngles = Vector3.zero;
		}
		else if (padDirection.x < -0.05)
		{
			GMRewrite.currentCharacter.transform.eulerAngles = new Vector3(0f, 180f, 0f);
		}
		float absoluteX = Mathf.Abs(padDirection.x);
		xPreviousAbsolute = Mathf.Max(xPreviousAbsolute, absoluteX);
		// Speed is half of max scaled by stick strength: with max 10, a full push gives 5 and a
		// half push gives 2.5.
		e.Speed.currentValue = e.Speed.maxValue * 0.5f * absoluteX;
		if (e.ccont.isGrounded)
		{
			// Uses e's local forward, so after the flip above the move follows the facing in
			// either direction.
			moveDirection = Vector3.forward;
			moveDirection = e.transform.TransformDirection(moveDirection);
			moveDirection *= e.Speed.currentValue;
			if (e.jumping)
			{
				e.anim.SetTrigger("Jump");
				moveDirection.y = jumpHeight;
				e.jumping = false;
			}
		}
		else
		{
			// Airborne frames keep the horizontal part from the last grounded frame and only add
			// gravity to y.
			moveDirection.y += e.LocalGravity * Time.deltaTime;
		}
		// inAir is true when a downward ray no longer than stepOffset hits nothing on the Default
		// layer.
		e.inAir = !Physics.Raycast(new Ray(e.transform.position, Vector3.down), e.ccont.stepOffset, 1 << LayerMask.NameToLayer("Default"));
		e.ccont.Move(moveDirection * Time.deltaTime);
	}

	public void MoveReference(Entity e)
	{
		Vector3 padDirection = InputController.instance.Joystick.GetPadDirection();
		float stickAngle = (!(padDirection == Vector3.zero)) ? Vector2.Angle(Vector2.up, (Vector2)padDirection) : 0f;
		float angleFraction = stickAngle / 180f;
		float turnSide = (Vector3.Cross(Vector3.up, padDirection).z > 0f) ? (-1f) : 1f;
		// This is the sign of 0.75 minus angleFraction: positive below 135 degrees from up and
		// negative beyond. Mathf.Sign returns 1 for zero, so exactly 135 degrees counts as
		// forward; pulling straight back gives 0.75 - 1 = -0.25, so -1.
		float forwardSign = Mathf.Sign(0.5f + -1f * (angleFraction % 1f - 0.25f));
		float targetSpeed = 0f;
		if (forwardSign > 0.05f)
		{
			targetSpeed = e.Speed.maxValue * forwardSign * padDirection.z;
			if (e.sprinting)
			{
				targetSpeed = e.Speed.maxValue + e.Sprint.maxValue;
			}
		}
		else if (forwardSign < -0.05f)
		{
			targetSpeed = e.Speed.maxValue * forwardSign * 0.5f * padDirection.z;
		}
		else
		{
			targetSpeed = 0f;
		}
		// turnAmount reaches 1 at 135 degrees; for example, a stick at 90 degrees gives 0.5 / 0.75
		// ≈ 0.67.
		float turnAmount = Mathf.Clamp(angleFraction, 0f, 0.75f) / 0.75f;
		angle = Mathf.Lerp(angle, e.Agility.maxValue * turnAmount * turnSide * padDirection.z, 0.5f);
		// Turning is applied only while heading forward, so backing up doesn't rotate the
		// character.
		if (forwardSign > 0f)
		{
			e.transform.RotateAround(e.transform.position, Vector3.up, angle * Time.deltaTime);
		}
		e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, targetSpeed, 0.5f);
		if (e.ccont.isGrounded)
		{
			moveDirection = Vector3.forward;
			moveDirection = e.transform.TransformDirection(moveDirection);
			moveDirection *= e.Speed.currentValue;
			if (e.jumping)
			{
				e.anim.SetTrigger("Jump");
				moveDirection.y = e.Jump.maxValue;
				e.jumping = false;
			}
		}
		else
		{
			moveDirection.y += e.LocalGravity * Time.deltaTime;
		}
		e.inAir = !Physics.Raycast(new Ray(e.transform.position, Vector3.down), e.ccont.stepOffset, 1 << LayerMask.NameToLayer("Default"));
		e.ccont.Move(moveDirection * Time.deltaTime);
	}

	public override Vector3 GetMovementVector()
	{
		return moveDirection;
	}
}
