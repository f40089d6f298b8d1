/*
 * Extends the race to several opponents, each with its own start point, end point and lane offset.
 * InitOpponents places them and gives each a looping patrol of RaceTrack while keeping them
 * frozen. MoveOpponents releases them when the countdown ends, at the same moment RaceStarted is
 * set so UpdateExtension begins timing. After an exit, ResetOpponents moves each opponent to its
 * end point and lets it wander there.
 */
using UnityEngine;

public class DragRaceMultiOpponent : DragRaceExtension 
{
    [System.Serializable]
    public struct MultiOpponent
    {
        public Entity opponent;
        public Transform start;
        public Transform end;
        /// <summary>
        /// Passed to this opponent's patrol as its horizontalOffset.
        /// </summary>
        public float horizontalOffset;
    }

    public MultiOpponent[] Opponents;

    /// <summary>
    /// False until the countdown ends and again after exit; UpdateExtension does nothing while it
    /// is false.
    /// </summary>
    bool RaceStarted;

    public DragRaceMultiOpponent(MissionState state) : base(state.context) { }

    public DragRaceMultiOpponent(MissionContext context) : base(context) { }

    public override void PreEntry()
    {
        base.PreEntry();
        InitOpponents();
        FinishLine.gameObject.SetActive(true);
        timer = 0;

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
    }

    void InitOpponents()
    {
        for(int i = 0; i < Opponents.Length; i++)
        {
            // Copying the struct works here because only the objects it references are changed,
            // never its own fields.
            MultiOpponent opp = Opponents[i];
            opp.opponent.transform.position = opp.start.position;
            opp.opponent.transform.rotation = opp.start.rotation;
            opp.opponent.Agility.SetMultiplier(context.MissionDifficultyMultiplier);
            opp.opponent.Speed.SetMultiplier(context.MissionDifficultyMultiplier);

            AI_PatrolMovement ai = MovementBase.CreatePatrol();
            ai.horizontalOffset = opp.horizontalOffset;
            ai.runDistanceThreshold = 0.0f;
            ai.direction = direction;
            ai.deadzone = deadzone;
            ai.looping = true;
            ai.SetWaypoints(RaceTrack);
            opp.opponent.SetMovement(ai);
            // canMove is off, so opponents hold their position through the countdown while their
            // patrol is already assigned.
            opp.opponent.canMove = false;
        }
    }

    void MoveOpponents()
    {
        for (int i = 0; i < Opponents.Length; i++)
        {
            Opponents[i].opponent.canMove = true;
        }
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;
        // The display shows the full MissionTime before the countdown starts.
        InputController.SetRaceTime(context.MissionTime);
        CenterScreenText.instance.Countdown(() =>
        {
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
            AudMgr.PlayBGM(context.MissionSong);
            GMRewrite.canChangeControl = true;
            context.Player.canMove = true;

            ObjectiveArrow.SetTarget(FinishLine);
            RaceStarted = true;

            MoveOpponents();
        });
    }

    public override void UpdateExtension()
    {
        if (RaceStarted)
        {
            timer += Time.deltaTime;
            // The display shows the remaining time, so a MissionTime of 60 and a timer of 12.5
            // show 47.5.
            InputController.SetRaceTime(context.MissionTime - timer);
            if (FinishLine.GetComponent<Collider>().bounds.Intersects(context.Player.ccont.bounds))
            {
                SocialWrapper.instance.GrantAchievement("ACHIEVEMENT_RACE_WIN_ID");
                context.Win = true;
                Exit();
            }

            bool loseCondition = false;
            // Any opponent touching the line loses the race. Null entries are skipped, and the
            // loop stops at the first hit.
            for(int i = 0; i < Opponents.Length; i++)
            {
                Entity Opponent = Opponents[i].opponent;
                if (Opponent)
                {
                    if (FinishLine.GetComponent<Collider>().bounds.Intersects(Opponent.ccont.bounds))
                    {
                        loseCondition = true;
                        break;
                    }
                }
            }

            if(loseCondition)
            {
                context.Win = false;
                Exit();
            }
            
            // Running out of time loses here even when opponents exist, unlike the base race.
            if (timer > context.MissionTime)
            {
                context.Win = false;
                Exit();
            }
        }
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        // Clearing RaceStarted first stops UpdateExtension from reaching another result while the
        // fade runs.
        RaceStarted = false;
        FinishLine.gameObject.SetActive(false);
        ObjectiveArrow.SetTarget(null);

        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;

        context.state = state;
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
        if (fade)
        {
            Fader.instance.Fade(Color.black, 1, false, () =>
            {
                // Opponents are moved only once the screen is black, or straight away when there
                // is no fade.
                InputController.SetRaceTime(-1);
                ResetOpponents();
                context.state.Entry();
            });
        }
        else
        {
            InputController.SetRaceTime(-1);
            ResetOpponents();
            context.state.Entry();
        }
    }

    /// <summary>
    /// Moves each opponent to its end point and gives it a wander movement with radius 10 around
    /// that point.
    /// </summary>
    void ResetOpponents()
    {
        for (int i = 0; i < Opponents.Length; i++)
        {
            MultiOpponent opp = Opponents[i];
            opp.opponent.transform.position = opp.end.position;
            opp.opponent.transform.rotation = opp.end.rotation;

            AI_WanderMovement ai = MovementBase.CreateWander();
            ai.radius = 10;
            ai.SetWaypoint(opp.end);
            opp.opponent.SetMovement(ai);
        }
    }
}
