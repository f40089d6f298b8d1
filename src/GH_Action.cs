/*
 * Wraps a callback that fires once when a checked value reaches its threshold. Reset rearms it,
 * and Clear drops the callback.
 */
using UnityEngine;
using System;

public class GH_Action
{
    public enum ActionType { PERCENTAGE, TIME }
    public ActionType actionType;

    public Action action;
    public float value;

    bool fired;

    public GH_Action(Action act, ActionType type, float value)
    {
        this.action = act;
        this.actionType = type;
        this.value = value;
    }

    public void Reset() {
        fired = false;
    }

    public void Clear() {
        action = null;
        value = 0;
        fired = false;
    }

    /// <summary>
    /// Values below the threshold return early. Equal or larger values invoke the callback once,
    /// and later calls do nothing until Reset.
    /// </summary>
    public void Check(float f) {
        if (f < value) {
            return;
        }
        if (!fired) {
            fired = true;
            action.Invoke();
        }
    }
}
