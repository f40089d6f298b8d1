/*
 * Fires enterEvent when the current character's own game object enters this trigger; other
 * colliders are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class CheckpointTrigger : MonoBehaviour
{
	public UnityEvent	enterEvent	= new UnityEvent();
	
	void Start()
	{
		
	}
	
	void OnTriggerEnter(Collider col)
	{
		if(col.gameObject == GMRewrite.currentCharacter.gameObject)
		{
			enterEvent.Invoke();
		}
	}
}
