/*
 * Runs a race that starts after a countdown. PreEntry freezes the player and scales the optional
 * opponent's Agility and Speed by the difficulty multiplier. Entry starts the music and the
 * opponent's looping patrol of RaceTrack once the countdown ends, and UpdateExtension decides the
 * result each frame. The player wins by touching FinishLine, and loses when the opponent touches
 * it or, if there is no opponent, when timer passes MissionTime.
 */
using UnityEngine;

public class DragRaceExtension : MissionExtension
{
    public Transform RaceTrack;
    public Transform FinishLine;
    /// <summary>
    /// Counts up in seconds from PreEntry, and is compared with MissionTime only when there is no
    /// opponent.
    /// </summary>
    public float timer;
    /// <summary>
    /// direction and deadzone are passed straight to the patrol movement built for the opponent
    /// here and in subclasses.
    /// </summary>
    public bool direction = true;
    public float deadzone = 10f;
    
    public DragRaceExtension(MissionState state) : this(state.context) { }

    public DragRaceExtension(MissionContext context)
    {
        this.context = context;
    }
    
    public override void PreEntry()
    {
        base.PreEntry();

        GMRewrite.canChangeControl = false;
        timer = 0;
        if (context.Opponent)
        {
            context.Opponent.Agility.SetMultiplier(context.MissionDifficultyMultiplier);
            context.Opponent.Speed.SetMultiplier(context.MissionDifficultyMultiplier);
        }
        context.Player.canMove = false;

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;
        
        CenterScreenText.instance.Countdown(() =>
        {
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
            AudMgr.PlayBGM(context.MissionSong);
            context.Player.canMove = true;

            if (context.Opponent)
            {
                AI_PatrolMovement ai = MovementBase.CreatePatrol();
                ai.horizontalOffset = context.Opponent.initialPatrolOffset;
                ai.runDistanceThreshold = 0.0f;
                ai.direction = direction;
                ai.deadzone = deadzone;
                ai.looping = true;
                ai.SetWaypoints(RaceTrack);
                context.Opponent.SetMovement(ai);
                // The objective arrow is set only when an opponent exists.
                ObjectiveArrow.SetTarget(FinishLine);
            }
            GMRewrite.canChangeControl = true;
        });
    }

    public override void UpdateExtension()
    {
        timer += Time.deltaTime;
        // Reaching the finish is detected by overlapping the finish collider's bounds with the
        // player's ccont bounds. The player is tested before the opponent in each frame.
        if (FinishLine.GetComponent<Collider>().bounds.Intersects(context.Player.ccont.bounds))
        {
            SocialWrapper.instance.GrantAchievement("ACHIEVEMENT_RACE_WIN_ID");
            context.Win = true;
            Exit();
        }

        if (context.Opponent)
        {
            if (FinishLine.GetComponent<Collider>().bounds.Intersects(context.Opponent.ccont.bounds))
            {
                context.Win = false;
                Exit();
            }
        }
        else if (timer > context.MissionTime)
        {
            context.Win = false;
            Exit();
        }
    }

    public override void Exit()
    {
        Exit(true);
    }

    public override void Exit(bool fade)
    {
        if (!exited)
        {
            print("Exiting");
            // The base call goes straight to MissionExtension's ExitToState and returns to
            // context.state.
            base.ExitToState(context.state, fade);
        }
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        ObjectiveArrow.SetTarget(null);

        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
        
        if (context.Opponent)
        {
            // The opponent is switched to idle so it stops patrolling the track after the race.
            context.Opponent.SetMovement(MovementBase.CreateIdle());
        }
        context.state = state;
        if (fade)
        {
            Fader.instance.Fade(Color.black, 1, false, () =>
            {
                context.state.Entry();
            });
        }
        else
        {
            context.state.Entry();
        }
    }
    

    public override void OnTriggerEnter(Collider col)
    {
    }
}
