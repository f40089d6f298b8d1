/// <summary>
/// Three movement modes, numbered 0 to 2: idle, wander and patrol.
/// </summary>
public enum NPCMovement{
	Idle,
	Wander,
	Patrol
}
