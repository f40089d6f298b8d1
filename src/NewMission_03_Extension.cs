/*
 * A checkpoint race against an opponent. After the opening dialogue and a countdown, the opponent
 * patrols the RaceTrack waypoints in a loop and a chain of timed checkpoints opens one at a time.
 * When the active checkpoint is reached by either racer, or its timer runs out, the next one
 * opens, and after the last one the finish line opens. The player wins only by touching the finish
 * line with at least checkpointsRequired of their own pickups. The opponent touching the finish
 * line, or reaching the end of its route, exits without a win. A win switches the time of day to
 * night when the mission exits.
 */
using UnityEngine;
using UnityEngine.Events;
using static GMRewrite;
using Random = UnityEngine.Random;

public class NewMission_03_Extension : MissionExtension
{
    /// <summary>
    /// Index into unlockedCharacters, used by UnlockGus.
    /// </summary>
    private static int GUS_ID = 3;

    public Transform RaceTrack;
    public Transform InitialWaypoint;
    public Collider FinishLine;
    public Collider[] Checkpoints;

    public bool direction = true;
    /// <summary>
    /// Seconds allowed for each checkpoint. The timer returns to this value whenever either racer
    /// collects a checkpoint.
    /// </summary>
    public float timeBetweenCheckpoints = 15;
    /// <summary>
    /// Serves both as the player's pickup count needed to win and as the total count beyond which
    /// the finish line is forced open.
    /// </summary>
    public int checkpointsRequired = 10;

    float timer;
    int checkpointIndex;

    /// <summary>
    /// Counts only the player's pickups. totalCheckpointsCollected also counts the opponent's.
    /// </summary>
    int checkpointsCollectedByPlayer;
    int totalCheckpointsCollected;

    bool raceStart;

    public NewMission_03_Extension(MissionState state) : this(state.context)
    {
    }

    public NewMission_03_Extension(MissionContext context)
    {
        this.context = context;
    }

    public override void PreEntry()
    {
        base.PreEntry();
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        // Every counter resets here so that re-entry starts a fresh race. raceStart stays false,
        // which makes UpdateExtension do nothing until the countdown ends.
        checkpointIndex = 0;
        checkpointsCollectedByPlayer = 0;
        totalCheckpointsCollected = 0;
        timer = 0;
        raceStart = false;
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;
        // Before the race the HUD shows the full time and 0 of checkpointsRequired.
        InputController.SetRaceTime(timeBetweenCheckpoints);
        InputController.SetRacePlacement(checkpointsCollectedByPlayer, checkpointsRequired);
        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () =>
        {
            CenterScreenText.instance.Countdown(() =>
            {
               
                context.Player.canMove = true;
                GMRewrite.canChangeControl = true;
                if (context.Opponent)
                {
                    AI_PatrolMovement Patrol = MovementBase.CreatePatrol();
                    // When the opponent reaches the last child of RaceTrack, for example index 7
                    // of 8, the mission exits. Win is not set here.
                    Patrol.actionOnIndex += (i) => //At end of route
                    {
                        if (i == RaceTrack.childCount - 1)
                        {
                            Exit();
                        }
                    };
                    Patrol.runDistanceThreshold = 0;
                    Patrol.slowDownThreshold = 0;
                    Patrol.direction = direction;
                    Patrol.looping = true;
                    Patrol.SetWaypoints(RaceTrack);
                    Patrol.horizontalOffset = 0;
                    context.Opponent.SetMovement(Patrol);
                    // The objective arrow gets its first target only inside this branch, so only
                    // when an opponent exists.
                    SetWaypoint(InitialWaypoint);
                }
                raceStart = true;

                timer = timeBetweenCheckpoints;
                AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
                AudMgr.PlayBGM(context.MissionSong);
            });

        });
    }
    public override void UpdateExtension()
    {
        if (!raceStart) return;

        InputController.SetRaceTime(timer);
        // On expiry the current checkpoint closes and the next one opens with fresh time. At the
        // last index the finish line opens instead, and because the timer is not reset, this
        // branch runs again on every later frame. For example, with 3 checkpoints, index 2 opens
        // the finish line.
        if (timer <= 0)
        {
            Checkpoints[checkpointIndex].gameObject.SetActive(false);
            if (checkpointIndex < Checkpoints.Length - 1)
            {
                timer = timeBetweenCheckpoints;
                checkpointIndex++;
                Checkpoints[checkpointIndex].gameObject.SetActive(true);
                ObjectiveArrow.SetTarget(Checkpoints[checkpointIndex].transform);
            }
            else
            {
                FinishLine.gameObject.SetActive(true);
                ObjectiveArrow.SetTarget(FinishLine.transform);
            }
        }
        else
        {
            timer -= Time.deltaTime;
        }

        if (context.Opponent)
        {
            // The opponent's pickups advance the chain and raise only the total. The HUD keeps
            // showing the player's own count.
            CheckColliders(Checkpoints, context.Opponent, (i) =>
            {
                timer = timeBetweenCheckpoints;
                Checkpoints[checkpointIndex].gameObject.SetActive(false);
                Checkpoints[i].gameObject.SetActive(false);

                // The index follows the checkpoint reached, so reaching the last one from an
                // earlier index opens the finish line.
                checkpointIndex = i;
                if (checkpointIndex < Checkpoints.Length - 1)
                {
                    checkpointIndex = i + 1;
                    Checkpoints[checkpointIndex].gameObject.SetActive(true);
                    ObjectiveArrow.SetTarget(Checkpoints[checkpointIndex].transform);
                }
                else
                {
                    FinishLine.gameObject.SetActive(true);
                    ObjectiveArrow.SetTarget(FinishLine.transform);
                }

                totalCheckpointsCollected++;
                InputController.SetRacePlacement(checkpointsCollectedByPlayer, checkpointsRequired);
            });
        }

        // The same advance as the opponent's, plus a sound and an increase to both counters.
        CheckColliders(Checkpoints, context.Player, (i) =>
        {
            AudMgr.PlaySFX(AudMgr.instance.buttonOn);
            timer = timeBetweenCheckpoints;
            Checkpoints[checkpointIndex].gameObject.SetActive(false);
            Checkpoints[i].gameObject.SetActive(false);

            checkpointIndex = i;
            if (checkpointIndex < Checkpoints.Length - 1)
            {
                checkpointIndex = i + 1;
                Checkpoints[checkpointIndex].gameObject.SetActive(true);
                ObjectiveArrow.SetTarget(Checkpoints[checkpointIndex].transform);
            }
            else
            {
                FinishLine.gameObject.SetActive(true);
                ObjectiveArrow.SetTarget(FinishLine.transform);
            }

            checkpointsCollectedByPlayer++;
            totalCheckpointsCollected++;
            InputController.SetRacePlacement(checkpointsCollectedByPlayer, checkpointsRequired);
        });

        // Forces the finish line open once the combined total passes the requirement. For example,
        // with a requirement of 10 this happens on the 11th pickup.
        if (totalCheckpointsCollected > checkpointsRequired && !FinishLine.gameObject.activeSelf)
        {
            FinishLine.gameObject.SetActive(true);
        }

        // The player's finish check runs before the opponent's. When the player has too few
        // pickups, Win is left unchanged and the mission still exits.
        if (FinishLine.GetComponent<Collider>().bounds.Intersects(context.Player.ccont.bounds))
        {
            FinishLine.gameObject.SetActive(false);
            if (checkpointsCollectedByPlayer >= checkpointsRequired)
            {
                context.Win = true;
            }
            Exit();
        }

        if (context.Opponent)
        {
            // The opponent reaching the finish line sets Win to false explicitly.
            if (FinishLine.GetComponent<Collider>().bounds.Intersects(context.Opponent.ccont.bounds))
            {
                FinishLine.gameObject.SetActive(false);
                context.Win = false;
                Exit();
            }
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
            base.ExitToState(context.state, fade);
        }
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        ObjectiveArrow.SetTarget(null);
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        FinishLine.gameObject.SetActive(false);
        // Only the checkpoint at the current index is hidden here. The HUD timer and placement are
        // cleared with -1.
        Checkpoints[checkpointIndex].gameObject.SetActive(false);
        if (context.Opponent)
        {
            context.Opponent.SetMovement(MovementBase.CreateIdle());
        }
        InputController.SetRaceTime(-1);
        InputController.SetRacePlacement(-1);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);
        context.state = state;
        if (fade)
        {
            Fader.instance.Fade(Color.black, 1f, false, () =>
            {
                // Night is applied before the next state's Entry, and only after a win.
                if (context.Win)
                {
                    DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Night"));
                }
                context.state.Entry();
            });
        }
        else
        {
            if (context.Win)
            {
                DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Night"));
            }
            context.state.Entry();
        }

    }
    public override void OnTriggerEnter(Collider col)
    {
    }

    public void SetWaypoint(Transform t)
    {
        ObjectiveArrow.SetTarget(t);
    }

    /// <summary>
    /// Scans the colliders in array order, skipping inactive ones. It runs the callback with the
    /// index of the first collider that intersects the entity and returns true, or returns false if
    /// none do.
    /// </summary>
    public bool CheckColliders(Collider[] cols, Entity e, System.Action<int> act)
    {
        for (int i = 0; i < cols.Length; i++)
        {
            Collider checkpoint = cols[i];
            if (checkpoint.gameObject.activeSelf)
            {
                if (checkpoint.bounds.Intersects(e.ccont.bounds))
                {
                    act(i);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the time to night, marks this character as unlocked and, in every tracked population
    /// manager, returns all citizens and turns spawning off.
    /// </summary>
    public void UnlockGus()
    {
        DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Night"));
        unlockedCharacters[GUS_ID] = true;

        CityPopulationManager[] pops = CityPopManTracker.instance.GetAll();
        for (int i = 0; i < pops.Length; i++)
        {
            pops[i].ReturnAllCitzens();
            pops[i].canSpawn = false;
        }
    }
}
