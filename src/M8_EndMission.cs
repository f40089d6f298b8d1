/*
 * Ends the mission when the mission player enters. The player falls toward one side, and the game
 * exits to freeroam only if health is at least 1. The parent Entity, if there is one, is halted. A
 * flag cleared on enable limits this to once.
 */
using UnityEngine;

public class M8_EndMission : MonoBehaviour {
	private bool triggered;

	public void Reset (){
		triggered = false;
	}

	void OnEnable(){ Reset(); }

	void OnTriggerEnter(Collider col){
		if (!triggered && GMRewrite.currentMission != null && col.gameObject == GMRewrite.currentMission.Player.gameObject) {
			// Positive when the player faces right of the line to this trigger.
			int side = Vector3.Cross(transform.position - col.transform.position, col.transform.forward).y > 0 ? 1 : -1;
			(GMRewrite.currentCharacter as PlayerController).FallOver(side);
			
			if (GMRewrite.currentCharacter.Health.currentValue >= 1f) {
				GMRewrite.currentMission.ExitToFreeroam(true, false);
			}
			
			triggered = true;

			Entity dog;
			if ((dog = transform.parent.GetComponent<Entity>()) != null){
				print (dog.name);
				dog.SetMovement(null);
				dog.Speed.currentValue = 0;
				dog.canMove = false;
			}
		}
	}
}
