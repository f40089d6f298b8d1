/*
 * Picks a random RacePaths entry for each run of the graffiti mission, takes only its track, and
 * keeps that path's objects shown until exit.
 */
using UnityEngine;

public class GraffitiRandomPath : GraffitiExtension
{
    public RacePaths[] racePaths;
    RacePaths selectedPath;

    public GraffitiRandomPath(MissionState state) : base(state.context) { }

    public GraffitiRandomPath(MissionContext context) : base(context) { }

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
            // Only the track is taken from the path, and it is set before base.PreEntry runs.
            RaceTrack = selectedPath.raceTrack;

            selectedPath.ToggleThese(true);
        }

        base.PreEntry();

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        // Hides this run's path objects before the base exit.
        selectedPath.ToggleThese(false);
        base.ExitToState(state, fade);
    }
}
