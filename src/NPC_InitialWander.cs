using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(NPCController))]
public class NPC_InitialWander : NPC_InitialBase 
{	
	// Use this for initialization
	void Start () 
	{
		AI_WanderMovement wander = MovementBase.CreateWander();;
		
		// SetWaypoint uses the default radius and wait values. The values assigned below only
		// affect later points.
		wander.SetWaypoint(target);
		// floatValues needs at least six entries.
		wander.runDistanceThreshold = floatValues[0];
		wander.slowDownThreshold = floatValues[1];
		wander.deadzone = floatValues[2];
		wander.baseWaitTime = floatValues[3];
		wander.additionalRandomWaitTime = floatValues[4];
		wander.radius = floatValues[5];
		wander.actionOnPoint = actionOnPoint;


		npc.SetMovement(wander);

		Destroy(this);
	}
}
