/*
 * Drives the player dog each frame. UpdateEntity handles death and the stamina tutorial prompt,
 * tracks landing and steers the sniff helper. It runs the joystick movement, then lifts the
 * CharacterController centre by the animator's AdditionalY value. LateUpdate feeds speed and air
 * state to the animator. Bark, dig, roll, hit and pet run as coroutines that toggle flags and
 * animator parameters over timed waits. CancelEverything stops all of them at once and resets
 * those flags, so an interrupted coroutine never reaches its own cleanup.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : Entity
{

	public bool hit;
	public bool landing;

	public float sniffMoveRate;
	public ParticleSystem digParticles;
	public GameObject sniff;
	public Transform sniffTarget;
	public Transform sniffZone;
	public float animJumpHeight = 3f;

	Vector3 defaultCenter;
	
	public AudioClip barkClip;

	public bool killable;

	public bool barkTick;
	public float particleSpeed;

	/// <summary>
	/// Waits in seconds between dig bursts, about 3.53 s in total; with the final 2/3 s wait a dig
	/// keeps the player still for roughly 4.2 s.
	/// </summary>
	public static float[] burstDelay2 = new float[] { 1.5f, 0.5f, 0.5f, 1f / 3f, 0.23333333f, 0.13333334f, 0.13333334f, 0.2f };

	void Start()
	{
		// get movement source
		movement = MovementBase.CreateJoystick();

		// Captured once at start; UpdateCContPosition offsets from it each frame.
		defaultCenter = ccont.center;
	}

	/// <summary>
	/// Updates the entity in every frame
	/// </summary>
	public override void UpdateEntity()
	{
		// test kill player
		if (killable && Health.currentValue <= 0f)
		{
			// stayDead makes a running GetHit skip its CancelEverything so the death pose stays.
			// Clearing killable reports the death only once, until health rises above zero again.
			stayDead = true;
			if (GMRewrite.currentMission)
			{
				DeathTracker.instance.MissionDeath();
			}
			else
			{
				DeathTracker.instance.PlayerDeath();
			}

			killable = false;
		}
		if (!killable && Health.currentValue > 0f)
		{
			killable = true;
		}


		// tutorial state check
		if (!GMRewrite.tutorialStaminaLost && Stamina.currentValue <= 0f && GMRewrite.currentMission == null)
		{
			// The stamina prompt appears once, outside missions, and only while no comic canvas,
			// dialogue head or fade is showing.
			var shouldShow = true;
			if (ComicCutsceneManager.instance)
				shouldShow = !ComicCutsceneManager.instance.comicMan.canvas.gameObject.activeSelf;
			var dialogueHidden = !DialogueComic.instance.headLeft.gameObject.activeSelf;
			var notFading = !(Fader.status == Fader.FaderStatus.FADING);
			if (shouldShow && notFading && dialogueHidden)
			{
				DialogueComic.instance.DisplayDialogue(DEBUG_GlobalUpdate.instance.staminaLostDialogue, 0, () => { });
				GMRewrite.tutorialStaminaLost = true;
			}
		}

		if (!inAir)
		{
			if (landing)
			{
				landing = false;
			}
		}
		else
		{
			landing = true;
		}

		// sniffing code:
		if (anim.GetBool("Sniff"))
		{
			if (sniffTarget)
			{
				sniff.SetActive(true);
				sniff.transform.SetParent(sniffTarget);

				// Beyond 1 unit the sniff object walks toward the target at sniffMoveRate; within
				// it, it snaps to the player's position.
				if (Vector3.Distance(sniff.transform.position, sniffTarget.position) > 1f)
				{
					var dir = sniffTarget.position - sniff.transform.position;
					dir.Normalize();
					print("move " + dir);
					sniff.GetComponent<CharacterController>().SimpleMove(dir * sniffMoveRate);
				}
				else
				{
					sniff.transform.position = transform.position;
				}
			}
			else if (sniffZone)
			{
				InputController.instance.FPLook();
			}
		}
		else
		{
			sniff.SetActive(false);
			sniff.transform.SetParent(transform);
			sniff.transform.position = transform.position;
		}

		if (movement != null)
			movement.Move(this);

		UpdateCContPosition();
	}

	private void UpdateCContPosition()
	{
		var y = anim.GetFloat("AdditionalY");
		// E.g. AdditionalY 0.5 with animJumpHeight 3 raises the centre 1.5 units.
		ccont.center = defaultCenter + Vector3.up * y * animJumpHeight;
	}

	void LateUpdate()
	{
		Animate();
	}
	private void Animate()
	{
		anim.SetBool("inAir", inAir);

		// The Speed parameter is the speed fraction clamped to -1..1 plus the share of sprint
		// range above max. E.g. max 8, sprint max 4 and current 10 give 1 + 0.5 = 1.5.
		var sp_01 = Speed.currentValue / Speed.maxValue;
		var sprintRange = Mathf.Max(0f, Speed.currentValue - Speed.maxValue);
		var sprint_01 = sprintRange / Sprint.maxValue;

		var fs_01 = Mathf.Clamp(sp_01, -1f, 1f) + sprint_01;

		anim.SetBool("Sprint", sprinting);
		anim.SetFloat("Speed", fs_01);
	}
	
	public bool barking { get; set; }
	public override void Bark()
	{
		StartCoroutine(bark());
	}
	IEnumerator bark()
	{
		barking = true;
		anim.SetTrigger("Barking");
	
		// barkAnimOffsets.x and .y are the waits before the first and second bark sounds; in
		// mission 8 a blast also fires a quarter second after the first.
		yield return new WaitForSeconds(barkAnimOffsets.x);
		AudMgr.PlaySFX(barkClip);
		if (StaticM8Reference.isMission8)
		{
			yield return new WaitForSeconds(.25f);
			barkTick = true;
			StaticM8Reference.mission8.BlastCone.PlayBlast();
		}
		
		yield return new WaitForSeconds(barkAnimOffsets.y);
		AudMgr.PlaySFX(barkClip);
		barkTick = true;

		// barkTick stays true for one frame after the second bark, so per-frame readers see it
		// once.
		yield return null;
		barkTick = false;
		barking = false;
	}

	public bool digging { get; set; }

	public bool digTick;
	public void Dig()
	{
		StartCoroutine(perfectDig());
	}

	IEnumerator perfectDig()
	{
		canMove = false;

		digging = true;
		anim.SetBool("Digging", digging);

		int count = burstDelay2.Length;
		var emission = digParticles.emission;
		for (int i = 0; i < count; i++)
		{
			digTick = false;

			yield return new WaitForSeconds(burstDelay2[i]);

			// Only the final burst emits 300 particles and raises digTick; the earlier ones emit
			// 100.
			if (i == count - 1)
			{
				// get a bone
				digParticles.Emit(300);
				digTick = true; // count score
			}
			else
			{
				// default burst
				digParticles.Emit(100);
			}
		}

		yield return new WaitForSeconds(2f/3f);

		digTick = false;
		digging = false;
		anim.SetBool("Digging", digging);
		if (((PlayerController)GMRewrite.currentCharacter).sniffTarget)
			((PlayerController)GMRewrite.currentCharacter).sniffTarget.GetComponent<MeshRenderer>().enabled = true;

		canMove = true;
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.CompareTag("Projectile") || other.gameObject.CompareTag("Enemy"))
		{
			// The sign of the cross product's y tells which side the hitter is on, and that picks
			// the left or right damage or death animation.
			var pointLookedTowards = Vector3.Cross(transform.forward, other.transform.position - transform.position);
			var dir = pointLookedTowards.y > 0 ? 1 : -1;

			FallOver(dir);
		}

		if (other.gameObject.layer == LayerMask.NameToLayer("Water"))
		{
			inWater = true;
		}
	}
	public void FallOver(int dir)
	{
	
		// hit blocks further knockdowns until GetHit or CancelEverything clears it.
		if (!hit)
		{
			hit = true;
			StartCoroutine(GetHit(dir, true));
		}
	}

	bool inWater;

	bool stayDead { get; set; } // prevent the CancelEverything at the end of Ienumerator

	IEnumerator GetHit(int dir, bool reset)
	{
		// Each hit costs one health, clamped to 0..max; the death pose is used only when health is
		// empty and the player is killable.
		Health.currentValue = Mathf.Clamp(Health.currentValue - 1, 0, Health.maxValue);
		bool dead = Health.currentValue <= 0f;
		if (!dead || !killable)
		{
			string side = dir > 0 ? "TakeDamageR" : "TakeDamageL";
			anim.SetTrigger(side);
		}
		else
		{
			string side = dir > 0 ? "DeadRight" : "DeadLeft";
			anim.SetBool(side, true);
		}
		AudMgr.PlaySFX(AudMgr.instance.getHit);
		canMove = false;
		yield return new WaitForSeconds(1.8f);

		// CancelEverything stops every coroutine, this one included, and clears hit, so with
		// stayDead false control returns after 1.8 s. With stayDead set the pose is kept, stayDead
		// is cleared, and hit clears 1.5 s later.
		if (!stayDead)
			CancelEverything(true);

		yield return new WaitForEndOfFrame();
		stayDead = false;

		yield return new WaitForSeconds(1.5f);
		hit = false;
		
	}

	public override void Footstep()
	{
		// A water entry is consumed by one footstep, played at half volume with pitch between
		// 0.875 and 1.125.
		if (inWater)
		{
			inWater = false;
			aud.clip = AudMgr.instance.WalkWater;
			aud.volume = 0.5f;
			aud.pitch = 1f + (UnityEngine.Random.value - 0.5f) * 0.25f;
			aud.Play();

			return;
		}

		aud.volume = 1f;
		var ray = new Ray(GMRewrite.currentCharacter.transform.position, Vector3.down);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit))
		{
			if (hit.collider.CompareTag("Terrain"))
			{
				aud.volume = 0.5f;
				aud.clip = AudMgr.instance.WalkGrass;
			}
			else if (hit.collider.CompareTag("Wood"))
			{
				aud.clip = AudMgr.instance.WalkWood;
			}
			else
			{
				aud.clip = AudMgr.instance.WalkConcrete;
			}
		}
		// Other footsteps vary pitch between 0.5 and 1.5; if the ray hits nothing, the previous
		// clip is reused.
		aud.pitch = 1f + (UnityEngine.Random.value - 0.5f);
		aud.Play();

	}

	public Transform LeftHeadIKTarget;
	public Transform RightHeadIKTarget;
	public void GetPet(float duration, float speed)
	{
		StartCoroutine(pet(duration, speed));
	}
	IEnumerator pet(float duration, float speed)
	{
		Vector3 iL = LeftHeadIKTarget.position;
		Vector3 iR = RightHeadIKTarget.position;
		// head is the midpoint of the two IK targets. Each target's offset from it swings between
		// rotations built from plus and minus its Euler vector, eased by (1+sin(t*speed))/2. The
		// targets return to their start after duration.
		var head = iL + (iR - iL) / 2f;
		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			var dL = (iL - head);
			var dR = (iR - head);

			var sinTime = Mathf.Sin(t * speed);
			var refL = Vector3.Cross(Vector3.up, dL) * 27.5f;
			var refR = Vector3.Cross(Vector3.up, dR) * 27.5f;
			var time = (1f + sinTime) / 2f;
			dL = Quaternion.Lerp(
				Quaternion.Euler(refL),
				Quaternion.Euler(-refL),
				time) * dL;
			dR = Quaternion.Lerp(
				Quaternion.Euler(-refR),
				Quaternion.Euler(refR),
				time) * dR;

			Debug.DrawRay(head, dL);
			Debug.DrawRay(head, dR);

			LeftHeadIKTarget.position = head + dL;
			RightHeadIKTarget.position = head + dR;

			yield return null;
		}
		LeftHeadIKTarget.position = iL;
		RightHeadIKTarget.position = iR;

		yield return null;
	}

	public void Roll()
	{
		// Rolling is allowed only while movable, in the idle state of layer 0, and outside the
		// LOOK control method.
		if (!canMove || !anim.GetCurrentAnimatorStateInfo(0).IsName("idle") || GMRewrite._controlMethod == (int)CMRewrite.LOOK)
			return;
		anim.SetTrigger("Trick");
		StartCoroutine(Rolling());
	}

	public bool rolling;
	IEnumerator Rolling()
	{
		// Locks the current character's movement for the 2 second roll.
		GMRewrite.currentCharacter.canMove = false;
		rolling = true;
		yield return new WaitForSeconds(2f);
		rolling = false;
		GMRewrite.currentCharacter.canMove = true;
	}
	
	public void CancelEverything(bool canMove = false)
	{
		StopAllCoroutines();
		anim.SetBool("Digging", false);
		anim.SetBool("DeadLeft", false);
		anim.SetBool("DeadRight", false);
		anim.SetBool("Barking", false);
		anim.SetBool("Sniff", false);
		anim.ResetTrigger("Trick");
		anim.SetTrigger("ResetAnimations");
		digParticles.emissionRate = 0f;
		digging = false;
		rolling = false;
		barking = barkTick = false;
		hit = false;
		sprinting = running = walking = reverse = false;
		// Stamina is rounded down to a whole multiple of statValue; e.g. 7.4 with statValue 2
		// becomes 6.
		Stamina.currentValue = Mathf.Floor(Stamina.currentValue / Stamina.statValue) * Stamina.statValue;
		this.canMove = canMove;
	}
}
