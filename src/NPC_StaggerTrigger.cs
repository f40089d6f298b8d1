/*
 * Picks a hit reaction animation for an entity from where the attacker stands in the entity's
 * local frame. It plays the animation through a delayed coroutine that sets an animator bool and
 * plays a sound, then clears the bool after the duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NPC_StaggerTrigger
{
	public static void Stagger(Entity e, Transform attacker)
	{
		
		if (!e.allowSpecialInteractions)
			return;

		var v = e.transform.InverseTransformDirection(e.transform.position - attacker.transform.position);
		var v2D = new Vector2(v.x, v.z);
		// The attacker-to-entity offset is converted to local space and flattened to x/z, so only
		// the horizontal direction chooses among the four angle ranges below.
		var angle = RunnerUtils.AngleFromVector2(v2D) - 180f * Mathf.Sign(v.x);

		if (RunnerUtils.AngleWithinRange(-45, 45, angle))
		{
			// play left stagger animation
			Play(e, "HitRight", 0.5f, 0.5f);
		}
		else if (RunnerUtils.AngleWithinRange(45, 135, angle))
		{
			// In the 45 to 135 range either side is chosen with equal chance.
			bool left = UnityEngine.Random.value > 0.5f;
			if (left)
				Play(e, "HitRight", 0.5f, 0.5f);
			else
				Play(e, "HitLeft", 0.5f, 0.5f);
		}
		else if (RunnerUtils.AngleWithinRange(135, -135, angle))
		{
			// play right stagger animation
			Play(e, "HitLeft", 0.5f, 0.5f);
		}
		else if (RunnerUtils.AngleWithinRange(-135, -45, angle))
		{
			// Knockdown starts slightly sooner, after 0.45 s, and holds for the same 0.5 s.
			Play(e, "HitKnockDown", 0.45f, 0.5f);
		}
	}

	private static void Play(Entity e, string anim, float start, float duration)
	{
		e.LaunchCoroutine(AnimateAndWait(e, anim, start, duration));
	}

	private static IEnumerator AnimateAndWait(Entity e, string anim, float start, float duration)
	{
		// start delays the animation; duration is how long the bool stays set before clearing.
		yield return new WaitForSeconds(start);
		e.anim.SetBool(anim, true);
		AudMgr.PlaySFX(AudMgr.instance.jumpAttack);
		yield return new WaitForSeconds(duration);
		e.anim.SetBool(anim, false);
	}
}
