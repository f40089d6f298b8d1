/*
 * Picks one of several race layouts at random for each run. RacePaths bundles a track, a finish
 * line and objects to show. DragRaceRandomPath puts the chosen track and finish line into the race
 * before setup, and keeps the path's objects shown until exit.
 */
using UnityEngine;

[System.Serializable]
public class RacePaths
{
    public Transform raceTrack;
    public Transform finishLine;
    public GameObject[] EnableThese;

    /// <summary>
    /// Sets every object in EnableThese active or inactive; an empty array does nothing.
    /// </summary>
    public void ToggleThese(bool active)
    {
        for(int i = 0; i < EnableThese.Length; i++)
        {
            EnableThese[i].SetActive(active);
        }
    }
}

public class DragRaceRandomPath : DragRaceExtension
{
    public RacePaths[] racePaths;
    RacePaths selectedPath;

    public DragRaceRandomPath(MissionState state) : base(state.context) { }

    public DragRaceRandomPath(MissionContext context) : base(context) { }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so 3 paths give index 0, 1 or 2.
    /// </summary>
    RacePaths RandomPath()
    {
        // An empty array throws.
        return racePaths[Random.Range(0, racePaths.Length)];
    }

    public override void PreEntry()
    {
        selectedPath = RandomPath();
        if (selectedPath != null)
        {
            // These are assigned before base.PreEntry, so the race setup and Entry use the chosen
            // track and finish line.
            RaceTrack = selectedPath.raceTrack;
            FinishLine = selectedPath.finishLine;

            selectedPath.ToggleThese(true);
        }

        base.PreEntry();

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
    }

    public override void UpdateExtension()
    {
        base.UpdateExtension();
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        // Hides the chosen path's objects before the base exit runs.
        selectedPath.ToggleThese(false);
        base.ExitToState(state, fade);
    }


    public override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col);
    }
}
