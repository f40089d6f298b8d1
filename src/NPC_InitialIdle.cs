/*
 * Builds an idle movement with gravity from boolValues[0], sets it on the controller, then removes
 * itself.
 */
using UnityEngine;

public class NPC_InitialIdle : NPC_InitialBase 
{
	// Use this for initialization
	void Start () 
	{
		AI_IdleMovement idle = MovementBase.CreateIdle();
		idle.gravity = boolValues[0];
		
		npc.SetMovement(idle);
		
		Destroy(this);
	}
}
