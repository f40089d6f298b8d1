using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(NPCController))]
public class NPC_InitialWander : NPC_InitialBase 
{	
	// Use this for initialization
	void Start () 
	{
		AI_WanderMovement wander = MovementBase.CreateWander();
		
		// floatValues needs at least six entries.
		wander.runDistanceThreshold = floatValues[0];
		wander.slowDownThreshold = floatValues[1];
		wander.deadzone = floatValues[2];
		wander.baseWaitTime = floatValues[3];
		wander.additionalRandomWaitTime = floatValues[4];
		wander.radius = floatValues[5];
		wander.actionOnPoint = actionOnPoint;
		// Set after the values, so the first point already uses this radius and wait.
		wander.SetWaypoint(target);


		npc.SetMovement(wander);

		Destroy(this);
	}
}
