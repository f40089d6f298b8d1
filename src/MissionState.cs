using UnityEngine;

/// <summary>
/// Declares what a mission state implements: pre-entry, entry, per-frame update, exit with optional
/// fade, handoff to another state and trigger events, around a settable MissionContext.
/// </summary>
public abstract class MissionState
{
	MissionContext _context;
	
	public MissionContext context { get { return _context; } set { _context = value; } }
	
	public abstract void PreEntry();
	public abstract void Entry();
	public abstract void Update();
	public abstract void Exit(bool fade);
	public abstract void ExitToState(MissionState state, bool fade);
	public abstract void OnTriggerEnter(Collider col);
	public abstract void OnTriggerExit(Collider col);
}
