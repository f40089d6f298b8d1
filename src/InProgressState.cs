/*
 * Mission state for a running mission: each lifecycle and trigger-enter callback is forwarded to
 * the mission's MissionExtension, and trigger exits are ignored.
 */
using UnityEngine;

public class InProgressState : MissionState {

    MissionExtension ext;

    public InProgressState(MissionExtension ext) {
        this.ext = ext;
        this.context = ext.context;
    }

    /// <summary>
    /// Copy constructor shares the given state's extension and context objects rather than building
    /// new ones.
    /// </summary>
    public InProgressState(InProgressState state) {
        this.ext = state.ext;
        this.context = state.context;
    }

    public override void PreEntry() {
        ext.PreEntry();
    }

    public override void Entry() {
        ext.Entry();
    }

    public override void Update() {
        ext.UpdateExtension();
    }

    public override void Exit(bool fade) {
        ext.Exit(fade);
    }

    public override void ExitToState(MissionState state, bool fade) {
        ext.ExitToState(state, fade);
    }

    public override void OnTriggerEnter(Collider col) {
        ext.OnTriggerEnter(col);
    }

    public override void OnTriggerExit(Collider col) {
    }

    public MissionExtension GetExtension() {
        return ext;
    }
}
