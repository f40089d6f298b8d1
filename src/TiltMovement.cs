/*
 * Camera-relative movement. The heading angle turns toward the driving orbit camera's currentAngle
 * at up to Agility.maxValue degrees per second, and the character faces and moves along the
 * opposite of that heading. Target speed comes from the entity's walking, running, reverse,
 * sprinting and pose flags. Current speed eases halfway toward it each frame and is zeroed when
 * the entity can't move. Grounded frames rebuild velocity and apply a jump unless a lying,
 * sniffing or sitting pose is active; airborne frames accumulate gravity.
 */
using UnityEngine;

[System.Serializable]
public class TiltMovement : MovementBase
{
	private Vector3 moveDirection;

	private float angle;

	private OrbitCameraMode reference;

	public TiltMovement(OrbitCameraMode driver)
	{
		SetDriver(driver);
	}

	public void SetDriver(OrbitCameraMode driver)
	{
		reference = driver;
		// Starting from the camera's current angle means the first frame begins with no turn.
		angle = driver.currentAngle;
	}

	public override void Move(Entity e)
	{
		float targetSpeed = 0f;
		bool busyPose = e.anim.GetBool("Laying") || e.anim.GetBool("Sniff") || e.anim.GetBool("Sitting");
		if (!e.walking)
		{
			targetSpeed = 0f;
		}
		else
		{
			if (e.running)
			{
				targetSpeed = e.Speed.maxValue;
			}
			else if (e.reverse)
			{
				// Example with max 14: reverse gives -2, plain walking 4.9, and laying or sniffing
				// 2, which overrides reverse and running too.
				targetSpeed = e.Speed.maxValue * -1f / 7f;
			}
			else
			{
				targetSpeed = e.Speed.maxValue * 0.35f;
			}
			if ((e.anim.GetBool("Laying") || e.anim.GetBool("Sniff")) && e.walking)
			{
				targetSpeed = e.Speed.maxValue * 1f / 7f;
			}
		}
		// Sprinting overrides every other case, even when the entity isn't walking.
		if (e.sprinting)
		{
			targetSpeed = e.Speed.maxValue + e.Sprint.maxValue;
		}
		float targetAngle = reference.currentAngle;
		angle = Mathf.MoveTowardsAngle(angle, targetAngle, e.Agility.maxValue * Time.deltaTime);
		float x = Mathf.Sin(angle * Mathf.Deg2Rad);
		float z = Mathf.Cos(angle * Mathf.Deg2Rad);
		Vector3 heading = new Vector3(x, 0f, z);
		if (e.canMove)
		{
			e.Speed.currentValue = Mathf.Lerp(e.Speed.currentValue, targetSpeed, 0.5f);
			// Facing and direction update only outside the ±0.05 speed band, so a nearly stopped
			// character keeps its rotation.
			if (e.Speed.currentValue >= 0.05f || e.Speed.currentValue <= -0.05f)
			{
				e.direction = angle / e.Agility.maxValue;
				e.transform.rotation = Quaternion.LookRotation(-heading);
			}
		}
		else
		{
			e.Speed.currentValue = 0f;
		}
		if (e.ccont.isGrounded)
		{
			moveDirection = -heading;
			moveDirection *= e.Speed.currentValue;
			if (e.canMove)
			{
				if (e.jumping)
				{
					if (!busyPose)
					{
						e.anim.SetTrigger("Jump");
						moveDirection.y = e.Jump.maxValue;
					}
					// The jump request is consumed even when a busy pose blocks it, so it doesn't
					// fire later.
					e.jumping = false;
				}
				else
				{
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
		// A rising or level y counts as airborne without a raycast; otherwise the ray tests every
		// layer except GroundLayerCheck within stepOffset.
		if (moveDirection.y >= 0f)
		{
			e.inAir = true;
		}
		else
		{
			e.inAir = !Physics.Raycast(new Ray(e.transform.position, Vector3.down), e.ccont.stepOffset, ~(1 << (int)e.GroundLayerCheck));
		}
		e.ccont.Move(moveDirection * Time.deltaTime);
	}

	public override Vector3 GetMovementVector()
	{
		return moveDirection;
	}
}
