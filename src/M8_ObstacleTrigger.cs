/*
 * Passes activation and reset to an obstacle, and activates it when the current character enters
 * this trigger.
 */
using UnityEngine;

public class M8_ObstacleTrigger : MonoBehaviour {

	public M8Obstacle obstacle;

	public void Activate (){
		obstacle.Activate();
	}

	public void Reset (){
		obstacle.Reset();
	}

	void OnTriggerEnter (Collider other){
		if (other.gameObject == GMRewrite.currentCharacter.gameObject){
			obstacle.Activate();
		}
	}
}
