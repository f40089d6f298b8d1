/*
 * While the mission player stays inside this trigger on a frame where its barkTick is set, the
 * linked obstacle's enemy is knocked over. It stops moving, the obstacle's hit collider is
 * disabled, and it switches to idle movement. If it allows special interactions, it then plays a
 * half-second hit animation to the left or right.
 */
using UnityEngine;
using System.Collections;

public class M8_BarkTrigger : MonoBehaviour {
	public M8_BarkObstacle obstacle;

	void OnTriggerStay(Collider col){
		if(GMRewrite.currentMission && col.gameObject == GMRewrite.currentMission.Player.gameObject && (GMRewrite.currentMission.Player as PlayerController).barkTick){
			KnockOver(obstacle.enemy, GMRewrite.currentMission.Player.transform);
		}
	}

	void KnockOver(Entity e, Transform t){
		// The canMove guard means the knockdown happens once, until something sets canMove again.
		if(e.canMove){
			e.canMove = false;
			obstacle.HitCollider.gameObject.SetActive(false);
			e.SetMovement(MovementBase.CreateIdle());
			Stagger(e, t);
			print ("Barked");
		}
	}

	void Stagger(Entity e, Transform attacker){
		if (!e.allowSpecialInteractions){
			return;
		}

		Vector3 side = e.transform.position - attacker.transform.position;
		// The sign of the cross product between this trigger's forward and the attacker-to-enemy
		// vector picks the hit side.
		int hitSide = Vector3.Cross(transform.forward, side).y > 0 ? 1 : -1;
		

		if (hitSide > 0){
			Play (e, "HitRight", 0f, 0.5f);
		}
		else{
			Play (e, "HitLeft", 0f, 0.5f);
		}
	}

	void Play(Entity e, string anim, float start, float duration){
		// The coroutine runs on the entity, not on this trigger.
		e.LaunchCoroutine(AnimateAndWait(e, anim, start, duration));
	}

	/// <summary>
	/// Holds the animator bool true for duration seconds after waiting start seconds. For example, 0 and
	/// 0.5 give a half-second hit pose.
	/// </summary>
	IEnumerator AnimateAndWait(Entity e, string anim, float start, float duration){
		yield return new WaitForSeconds(start);
		
		e.anim.SetBool(anim, true);
		AudMgr.PlaySFX (AudMgr.instance.jump);
		yield return new WaitForSeconds(duration);
		e.anim.SetBool(anim, false);
	}
}
