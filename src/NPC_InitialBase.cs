/*
 * Spawn-time setup component: on Start it runs Setup as a coroutine on the NPCController. Setup
 * adds the initializer matching mode, copies the inspector values into it, waits one frame and
 * then destroys this component. The added initializer builds the movement itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;


[RequireComponent(typeof(NPCController))]
public class NPC_InitialBase : MonoBehaviour 
{
	private NPCController _npc;
	public NPCMovement mode;
	
	public Transform target;
	public Transform track;
	public bool[] boolValues;
	public float[] floatValues;
	public UnityEvent actionOnPoint = new UnityEvent();
    public string test = "herpderp";


    /// <summary>
    /// Fetched lazily from the same object; RequireComponent ensures a controller exists.
    /// </summary>
    public NPCController npc
	{
		get 
		{
			if (_npc == null) 
			{
				_npc = transform.GetComponent<NPCController>();
			}
			
			return _npc;
		}
		set
		{ 
			_npc = value;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Coroutines belong to the MonoBehaviour that starts them, so starting it on the
		// controller ties it to the controller rather than to this component.
		npc.StartCoroutine( Setup() );
	}

	IEnumerator Setup() 
	{
		GameObject obj = gameObject;

		// Only the wander and patrol initializers receive actionOnPoint, and only the patrol
		// initializer receives track.
		switch (mode) 
		{
			case NPCMovement.Idle:
			NPC_InitialIdle idle = obj.AddComponent<NPC_InitialIdle>();

			idle.target = target;
			idle.boolValues = boolValues;
			idle.floatValues = floatValues;
			break;
			case NPCMovement.Wander:
			NPC_InitialWander wander = obj.AddComponent<NPC_InitialWander>();
			
			wander.target = target;
			wander.boolValues = boolValues;
			wander.floatValues = floatValues;
			wander.actionOnPoint = actionOnPoint;
			break;
			case NPCMovement.Patrol:
			NPC_InitialPatrol patrol = obj.AddComponent<NPC_InitialPatrol>();
			
			patrol.target = target;
			patrol.track = track;
			patrol.boolValues = boolValues;
			patrol.floatValues = floatValues;
			patrol.actionOnPoint = actionOnPoint;
			break;
		}

		yield return null;

		Destroy(this);
	}
}
