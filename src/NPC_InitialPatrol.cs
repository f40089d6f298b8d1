/*
 * Copies boolValues and floatValues into a new patrol movement in a fixed order, which needs at
 * least four bools and five floats. It then loads waypoints from target, track or both and hands
 * the movement to the controller.
 */
using UnityEngine;

public class NPC_InitialPatrol : NPC_InitialBase 
{	
	// Use this for initialization
	void Start () 
	{
		AI_PatrolMovement patrol = MovementBase.CreatePatrol();
		
		patrol.direction = boolValues[0];
		patrol.looping = boolValues[1];
		patrol.slowDownClose = boolValues[2];
		patrol.slowDownTurn = boolValues[3];

		patrol.runDistanceThreshold = floatValues[0];
		patrol.slowDownThreshold = floatValues[1];
		patrol.deadzone = floatValues[2];
		patrol.baseWaitTime = floatValues[3];
		patrol.horizontalOffset = floatValues[4];
		patrol.actionOnPoint = actionOnPoint;


		if (target != null && track == null)
		{
			patrol.SetWaypoint(target);
			npc.SetMovement(patrol);
			Destroy(this);
			return;
		}
		
		
		if (track != null && target == null)
		{
			patrol.SetWaypoints(track, patrol.direction);
			npc.SetMovement(patrol);
			Destroy(this);   
			return;
		}
		
		
		// With both set, the track is loaded and target replaces its starting waypoint; with
		// neither set, no movement is assigned and this component stays.
		if (track != null && target != null)
		{
			patrol.SetWaypoints(track, patrol.direction);
			patrol.currentTarget = target;
			npc.SetMovement(patrol);
			Destroy(this);
			return; 
		}
	}
}
