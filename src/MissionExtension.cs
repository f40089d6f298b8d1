/*
 * Base for per-mission behaviour bound to a MissionContext. Every Exit overload funnels into
 * ExitToState(state, fade), which sets exited, swaps context.state and calls its Entry, either at
 * once or after a one-second black fade.
 */
using UnityEngine;

public class MissionExtension : MonoBehaviour
{
	MissionContext _context;
	public MissionContext context {
		get { return _context; }
		set { _context = value; }
	}

	[HideInInspector]
	public bool exited = false;

	/// <summary>
	/// Clears exited so a new run starts unexited.
	/// </summary>
	public virtual void PreEntry ()
	{
		exited = false;
	}

	public virtual void Entry ()
	{}

	public virtual void UpdateExtension ()
	{
	}

	public virtual void Exit ()
	{
		exited = true;
		ExitToState(context.state);
	}

	public virtual void Exit (bool fade)
	{
		exited = true;
		ExitToState(context.state, fade);
	}

	/// <summary>
	/// Defaults to fading.
	/// </summary>
	public virtual void ExitToState (MissionState state)
	{
		exited = true;
		ExitToState(state, true);
	}

	public virtual void ExitToState (MissionState state, bool fade)
	{
		exited = true;
		// Leaving the running state goes to a results state built from the context; any other state
		// is entered as asked.
		if (state is InProgressState) {
			ExitToState(new ResultsMissionState(context), fade);
			return;
		}
		context.state = state;
		if (fade) Fader.instance.Fade(Color.black, 1.0f, false, () => { context.state.Entry(); });
		else context.state.Entry();
	}

	public virtual void OnTriggerEnter (Collider col)
    {}

	/// <summary>
	/// The win exit defaults to the context's PlayerEnd.
	/// </summary>
	public virtual Transform GetWinExit {
		get { return context.PlayerEnd; }
	}
}
