/*
 * Picks a random RacePaths entry for each run of the purse-snatch mission, takes its track, and
 * keeps that path's objects shown until exit.
 */
using UnityEngine;

public class PurseSnatchRandomPath : PurseSnatchExtension
{
    public RacePaths[] racePaths;
    RacePaths selectedPath;

    public PurseSnatchRandomPath(MissionState state) : base(state.context) { }

    public PurseSnatchRandomPath(MissionContext context) : base(context) { }

    RacePaths RandomPath()
    {
        // An empty array throws.
        return racePaths[Random.Range(0, racePaths.Length)];
    }
    public override void PreEntry()
    {
        base.PreEntry();
        // The path is chosen after base.PreEntry has run, so RaceTrack changes only after the base
        // setup.
        selectedPath = RandomPath();
        if (selectedPath != null)
        {
            RaceTrack = selectedPath.raceTrack;

            selectedPath.ToggleThese(true);
        }
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        // Hides this run's path objects before the base exit.
        selectedPath.ToggleThese(false);
        base.ExitToState(state, fade);
    }
}
