/*
 * Keeps the scene's ordered list of main missions and converts their completion state to and from
 * MissionSave entries, which GMRewrite stores in the save file. The first tracker to wake, or the
 * first one found on demand, becomes the shared instance. Missions can also be marked complete in
 * order, one per frame, through a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionTracker : MonoBehaviour {
    public MissionContext[] MainMissions = new MissionContext[0];

    private static MissionTracker _t;
    public static MissionTracker instance
    {
        get
        {
            if(_t == null)
            {
                _t = FindObjectOfType<MissionTracker>();
            }
            return _t;
        }
        set { _t = value; }
    }
    void Awake()
    {
        // The first tracker to wake keeps the instance; later ones do not replace it.
        if (_t == null) _t = this;
    }


    public void ActivateMissionsInOrder()
    {
        StartCoroutine(Activate());
    }

    /// <summary>
    /// Waits for the end of a frame after each mission, so each completion runs on a separate frame
    /// in array order.
    /// </summary>
    IEnumerator Activate()
    {
        for (int i = 0; i < MainMissions.Length; i++ )
        {
            MainMissions[i].MissionCompleteRunOnce();
            yield return new WaitForEndOfFrame();
        }

    }

    /// <summary>
    /// Expects saves to have no more entries than MainMissions; null slots are skipped.
    /// </summary>
    public void SetMissionsCompleted(MissionSave[] saves)
    {
        for (int i = 0; i < saves.Length; i++)
        {
            var ms = MainMissions[i];
           
                if (ms)
                {
                    ms.SetMissionData(saves[i]);
                }
        }
    }

    /// <summary>
    /// Builds one entry per main mission, in the same order that SetMissionsCompleted reads them
    /// back.
    /// </summary>
    public MissionSave[] GetMissionsCompleted()
    {
        MissionSave[] saves = new MissionSave[MainMissions.Length];

        for (int i = 0; i < saves.Length; i++ )
        {
            saves[i] = new MissionSave(MainMissions[i].MissionCompleted, MainMissions[i].CompletionCount, MainMissions[i].FailureCount);
        }
        return saves;
    }
}
