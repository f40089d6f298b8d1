/*
 * Knocks the mission player over on first entry, toward the side given by the cross product sign,
 * and halts the parent Entity if there is one. Enabling the object again clears the guard.
 */
using UnityEngine;

public class M8_KillBox : MonoBehaviour {
	private bool triggered;
	
	public void Reset (){
		triggered = false;
	}
	
	void OnEnable(){ Reset(); }
	
	void OnTriggerEnter(Collider col){
		if (!triggered && GMRewrite.currentMission != null && col.gameObject == GMRewrite.currentMission.Player.gameObject) {
			int fallSide = Vector3.Cross(transform.position - col.transform.position, col.transform.forward).y > 0 ? 1 : -1;
			(GMRewrite.currentCharacter as PlayerController).FallOver(fallSide);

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
