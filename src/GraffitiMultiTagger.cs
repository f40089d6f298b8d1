/*
 * Runs a timed chase against several taggers. PreEntry places each tagger at its start, sets its
 * tagging animation and scales its stats. Entry starts one TagAnim coroutine per tagger along its
 * own path, then the countdown. UpdateExtension counts the timer down, aims at the nearest tagger
 * not yet captured, and captures it when the player catches. The player wins only when every
 * tagger is captured and recoveredItem is set in that same frame; when the timer runs out, the
 * mission exits without Win being set here.
 */
using UnityEngine;
using System.Linq;

public class GraffitiMultiTagger : GraffitiExtension
{
    /// <summary>
    /// Opponents, OpponentStartEndPositions and OpponentPathParents are read by the same index, so
    /// the other two need at least as many entries as Opponents.
    /// </summary>
    public Entity[] Opponents;
    public Transform[] OpponentStartEndPositions;
    public Transform[] OpponentPathParents;

    /// <summary>
    /// One flag per opponent, rebuilt in PreEntry and set to true once that tagger has been caught.
    /// </summary>
    bool[] captured;

    public GraffitiMultiTagger(MissionState state) : base(state.context) { }

    public GraffitiMultiTagger(MissionContext context) : base(context) { }

    bool capturedAll
    {
        get
        {
            // All returns true for an empty array, so with no opponents this is always true.
            return captured.All(x => x == true);
        }
    }

    public override void PreEntry()
    {
        // exited is cleared here directly, and base.PreEntry is not called.
        exited = false;
        GMRewrite.canChangeControl = false;
        // The timer counts down from MissionTime and is shown as the remaining race time.
        timer = context.MissionTime;
        context.Player.canMove = false;

        captured = new bool[Opponents.Length];
        for (int i = 0; i < Opponents.Length; i++)
        {
            Opponents[i].transform.position = OpponentStartEndPositions[i].position;
            Opponents[i].transform.rotation = OpponentStartEndPositions[i].rotation;
            Opponents[i].canMove = true;
            Opponents[i].anim.SetBool("Tagging", true);
            captured[i] = false;

            Opponents[i].Agility.SetMultiplier(context.MissionDifficultyMultiplier);
            Opponents[i].Speed.SetMultiplier(context.MissionDifficultyMultiplier);
        }
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;
        for (int i = 0; i < Opponents.Length; i++)
        {
            // The coroutines run on context, not on this extension.
            context.StartCoroutine(TagAnim(Opponents[i], OpponentPathParents[i]));
            Opponents[i].aud.enabled = false;
        }

        InputController.SetRaceTime(context.MissionTime);
        CenterScreenText.instance.Countdown(() =>
        {
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
            AudMgr.PlayBGM(context.MissionSong);
            GMRewrite.canChangeControl = true;
            context.Player.canMove = true;
        });
    }

    public override void UpdateExtension()
    {
        timer -= Time.deltaTime;
        InputController.SetRaceTime(timer);
        if (timer <= 0)
        {
            Exit();
        }

        // Finds the nearest uncaptured tagger, which becomes context.Opponent and the arrow
        // target. If all taggers are captured, closest stays -1 and the button is not changed.
        float minDist = float.MaxValue;
        int closest = -1;
        for (int i = 0; i < Opponents.Length; i++)
        {
            if (captured[i])
            {
                continue;
            }

            float dist = Vector3.Distance(context.Player.transform.position, Opponents[i].transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                closest = i;
                context.Opponent = Opponents[i];
                ObjectiveArrow.SetTarget(context.Opponent.transform);
            }
        }

        if (closest >= 0 && !captured[closest])
        {
            // CATCH is shown within minimumDistance and JUMP farther away.
            InputController.MainButtonType type = minDist < minimumDistance ? InputController.MainButtonType.CATCH : InputController.MainButtonType.JUMP;
            InputController.instance.ChangeMainButton(type);

            if (context.Player.catchBaddie)
            {
                AttackThief(context.Opponent, context.Player);
                // catchBaddie is consumed, so one press captures one tagger.
                context.Player.catchBaddie = false;
                InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
                captured[closest] = true;
            }
        }

        if(capturedAll && recoveredItem)
        {
            context.Win = true;
            SocialWrapper.instance.GrantAchievement("ACHIEVEMENT_TAGGERS_ID");
            Exit();
        }
        else
        {
            // recoveredItem is cleared on every frame without a win, so it only counts when it is
            // set in the frame where every tagger is captured.
            recoveredItem = false;
        }
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;

        InputController.SetRaceTime(-1);

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
        context.state = state;
        if (fade)
        {
            Fader.instance.Fade(Color.black, 1, false, () =>
            {
                // The next state enters first, and the taggers are reset after it inside the fade
                // callback.
                context.state.Entry();
                for (int i = 0; i < Opponents.Length; i++)
                {
                    ResetChaseItems(Opponents[i]);
                    Opponents[i].SetMovement(MovementBase.CreateIdle());
                    Opponents[i].transform.position = OpponentStartEndPositions[i].position;
                    Opponents[i].transform.rotation = OpponentStartEndPositions[i].rotation;
                    Opponents[i].anim.SetBool("Tagging", true);
                    Opponents[i].aud.enabled = true;
                    ObjectiveArrow.SetTarget(null);
                }
            });
        }
        else
        {
            context.state.Entry();
            for (int i = 0; i < Opponents.Length; i++)
            {
                ResetChaseItems(Opponents[i]);
                Opponents[i].SetMovement(MovementBase.CreateIdle());
                Opponents[i].transform.position = OpponentStartEndPositions[i].position;
                Opponents[i].transform.rotation = OpponentStartEndPositions[i].rotation;
                Opponents[i].anim.SetBool("Tagging", true);
                Opponents[i].aud.enabled = true;
                ObjectiveArrow.SetTarget(null);
            }
        }

    }
}
