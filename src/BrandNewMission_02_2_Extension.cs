/*
 * Runs a mission in which two sweeping entities, the opponent and a victim, work the area while
 * the player can dig inside one trigger, bark inside another, and must reach a finish line without
 * being caught. PreEntry freezes the player and places the victim, and Entry unfreezes everyone
 * once the opening dialogue closes. UpdateExtension then checks the dig, catch, bark and finish
 * conditions every frame, starting coroutines that play dialogue and swap in patrol movement. The
 * shared caught flag lets only one sweeper attack per attempt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BrandNewMission_02_2_Extension : MissionExtension
{
    public Entity Victim;
    public Transform VictimStart;
    public Transform VictimEnd;
    public Transform VictimRoute;
    public Transform OpponentRoute;
    public Collider FinishLine;
    public PlayerDetector BarkTrigger;
    public PlayerDetector DigTrigger;
    /// <summary>
    /// Timings in seconds used by SweeperAttack: 0.25 before the player falls, 1.5 before the
    /// dialogue, and 0.1 before the attack animation is cleared, about 1.85 seconds in all.
    /// </summary>
    static float delay1 = 0.25f;
    static float delay2 = 1.5f;
    static float delay3 = 0.1f;

    /// <summary>
    /// Set once the first bark dialogue has shown, so standing inside BarkTrigger does not reopen
    /// it every frame.
    /// </summary>
    bool barkConversationComplete;

    /// <summary>
    /// Set when either sweeper detects the player; it blocks a second attack and the bark dialogue,
    /// and only PreEntry clears it.
    /// </summary>
    bool caught;

    /// <summary>
    /// Forwards to the context constructor so both ways of building the extension end with the same
    /// MissionContext.
    /// </summary>
    public BrandNewMission_02_2_Extension(MissionState state) : this(state.context) { }

    public BrandNewMission_02_2_Extension(MissionContext context)
    {
        this.context = context;
    }

    public override void PreEntry()
    {
        base.PreEntry();
        // Cleared on each entry so a catch from an earlier attempt does not block this one.
        caught = false;

        // Both triggers are turned back on here because the dig, bark and exit paths switch them
        // off.
        BarkTrigger.gameObject.SetActive(true);
        DigTrigger.gameObject.SetActive(true);
        barkConversationComplete = false;
        context.Opponent.HandSocket.gameObject.SetActive(true);
        // The collider and movement are restored here because a sweep attack turns off the
        // colliders of both sweepers.
        context.Opponent.GetComponent<CapsuleCollider>().enabled = true;
        context.Opponent.canMove = true;

        // Move victim to its end point
        Victim.canMove = true;
        Victim.SetMovement(MovementBase.CreateIdle());
        Victim.HandSocket.gameObject.SetActive(true);
        Victim.transform.position = VictimEnd.position;
        Victim.transform.rotation = VictimEnd.rotation;
        Victim.GetComponent<CapsuleCollider>().enabled = true;
        // Control stays locked until the opening dialogue in Entry closes and its callback
        // restores it.
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;

        // Music is held at minimum until Entry's dialogue callback fades it back up.
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;

        // Dialogue index 0 opens the mission, and everything inside the callback waits until that
        // dialogue closes.
        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () =>
        {
            GMRewrite.canChangeControl = true;
            context.Player.canMove = true;

            // Victim and opponent switch to sweeping anims
            context.Opponent.anim.SetBool("Sweeping", true);
            context.Opponent.GetComponent<AudioSource>().enabled = true;
            Victim.anim.SetBool("Sweeping", true);
            Victim.GetComponent<AudioSource>().enabled = true;
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
            AudMgr.PlayBGM(context.MissionSong);
        });
    }

    public override void UpdateExtension()
    {
        // The main button shows DIG while the player stands in DigTrigger and JUMP otherwise, and
        // it is refreshed every frame.
        InputController.instance.ChangeMainButton(DigTrigger.detected, InputController.MainButtonType.DIG, InputController.MainButtonType.JUMP);
        if(DigTrigger.detected && (context.Player as PlayerController).digTick)
        {
            // Clearing and disabling the trigger makes the dig fire only once.
            DigTrigger.detected = false;
            DigTrigger.gameObject.SetActive(false);
            // Moving the route's first waypoint to the player makes the patrol built in Cleanup
            // start from the spot where the player dug.
            OpponentRoute.GetChild(0).position = context.Player.transform.position;
            StartCoroutine(Cleanup());
        }

        PlayerDetector detector = context.Opponent.GetComponent<PlayerDetector>();
        // sweeping attack opponent
        if (detector.detected && !caught)
        {
            // Consuming detected and setting caught in the same frame keeps the victim check below
            // from starting a second attack. Both colliders are turned off for the length of the
            // attack.
            detector.detected = false;
            context.Opponent.GetComponent<CapsuleCollider>().enabled = false;
            Victim.GetComponent<CapsuleCollider>().enabled = false;
            caught = true;
            StartCoroutine(SweeperAttack(context.Opponent));
        }
        detector = Victim.GetComponent<PlayerDetector>();
        if (detector.detected && !caught)
        {
            detector.detected = false;
            Victim.GetComponent<CapsuleCollider>().enabled = false;
            context.Opponent.GetComponent<CapsuleCollider>().enabled = false;
            caught = true;
            StartCoroutine(SweeperAttack(Victim));
        }

        // victim barking
        if (BarkTrigger.detected)
        {
            // Freezing the player and zeroing Speed stops any momentum while dialogue 13 plays,
            // and the callback gives movement back.
            if (!barkConversationComplete && !caught)
            {
                context.Player.canMove = false;
                context.Player.running = false;
                context.Player.walking = false;
                context.Player.Speed.currentValue = 0.0f;

                DialogueComic.instance.DisplayDialogue(context.dialogue, 13, () =>
                {
                    context.Player.running = false;
                    context.Player.walking = false;
                    context.Player.canMove = true;
                });
                barkConversationComplete = true;
            }

            // Bark tick
            if ((context.Player as PlayerController).barkTick)
            {
                // Disabling the trigger ends this branch after a single bark, so FreakOut starts
                // only once.
                BarkTrigger.gameObject.SetActive(false);
                BarkTrigger.detected = false;
                StartCoroutine(FreakOut());
            }
        }

        // Check for player at finish line
        if(FinishLine.bounds.Intersects(context.Player.ccont.bounds)) 
        {
            // Win must be set before Exit, because ExitToState below reads it to choose the
            // ending.
            context.Win = true;
            Exit();
        }
    }

    /// <summary>
    /// Waits 0.1 s and shows dialogue 16, then sends the opponent once along OpponentRoute (looping
    /// off) with its hand socket hidden. Each waypoint reached shows the socket again and restarts
    /// the sweeping animation.
    /// </summary>
    IEnumerator Cleanup()
    {
        yield return new WaitForSeconds(.1f);

        DialogueComic.instance.DisplayDialogue(context.dialogue, 16, () =>
        {
            context.Opponent.HandSocket.gameObject.SetActive(false);
            AI_PatrolMovement ai = MovementBase.CreatePatrol();
            ai.horizontalOffset = 0;
            ai.runDistanceThreshold = 100.0f;
            ai.deadzone = 3.0f;
            ai.direction = true;
            ai.looping = false;
            ai.SetWaypoints(OpponentRoute);
            ai.actionOnPoint.AddListener(() =>
            {
                context.Opponent.HandSocket.gameObject.SetActive(true);
                context.Opponent.anim.SetBool("Sweeping", true);
            });
            context.Opponent.anim.SetBool("Sweeping", false);
            context.Opponent.GetComponent<AudioSource>().enabled = false;
            context.Opponent.SetMovement(ai);
        });
    }

    /// <summary>
    /// Stops the player, turns off the victim's collider, and after 0.5 s and dialogue 15 sends the
    /// victim once along VictimRoute with its sweeping animation and audio off.
    /// </summary>
    IEnumerator FreakOut()
    {
        context.Player.walking = context.Player.running = false;
        Victim.GetComponent<CapsuleCollider>().enabled = false;
        yield return new WaitForSeconds(.5f);

        DialogueComic.instance.DisplayDialogue(context.dialogue, 15, () =>
        {
            Victim.HandSocket.gameObject.SetActive(false);
            AI_PatrolMovement ai = MovementBase.CreatePatrol();
            ai.horizontalOffset = 0;
            ai.runDistanceThreshold = 0.0f;
            ai.deadzone = 15.0f;
            ai.direction = true;
            ai.looping = false;
            ai.SetWaypoints(VictimRoute);
            Victim.anim.SetBool("Sweeping", false);
            Victim.GetComponent<AudioSource>().enabled = false;
            Victim.SetMovement(ai);
        });
    }

    /// <summary>
    /// Turns the sweeper to face the player, plays the attack, knocks the player over toward the
    /// sweeper's side, shows the catch dialogue and fails the mission.
    /// </summary>
    IEnumerator SweeperAttack(Entity sweeper)
    {
        sweeper.canMove = false;
        context.Player.canMove = false;

        // AB runs from the player to the sweeper. Zeroing y keeps the rotation level, and -AB
        // makes the sweeper face the player.
        Vector3 AB = sweeper.transform.position - context.Player.transform.position;
        AB.y = 0; sweeper.transform.rotation = Quaternion.LookRotation(-AB.normalized, Vector3.up);

        sweeper.anim.SetBool("Sweeping", true);
        sweeper.GetComponent<AudioSource>().enabled = true;
        sweeper.anim.SetBool("SweepAttack", true);
        yield return new WaitForSeconds(delay1);

        // Example: with the player facing +z and the sweeper at +x, the cross product's y is +1,
        // so dir is 1. A sweeper at -x gives -1.
        int dir = Vector3.Cross(context.Player.transform.forward, sweeper.transform.position - context.Player.transform.position).y > 0 ? 1 : -1;
        (context.Player as PlayerController).FallOver(dir);
        yield return new WaitForSeconds(delay2);

        // The dialogue index is 10 + 8 × the entity ID, so ID 1 gives 18. The callback is empty,
        // so the coroutine simply moves on after delay3.
        DialogueComic.instance.DisplayDialogue(context.dialogue, 10 + 8 * sweeper.GetEntityID(), () =>
        {
        });
        yield return new WaitForSeconds(delay3);
        sweeper.anim.SetBool("SweepAttack", false);

        // Win is cleared first. When Health is 0 or below, no Exit is made here.
        context.Win = false;
        if (context.Player.Health.currentValue > 0)
        {
            Exit();
        }
    }

    public override void Exit()
    {
        // Exit with no argument always fades.
        Exit(true);
    }

    public override void Exit(bool fade)
    {
        // exited stops a second exit. The base call goes straight to MissionExtension's
        // ExitToState, not to the override below, and returns to context.state.
        if (!exited)
        {
            print("Exiting");
            base.ExitToState(context.state, fade);
        }
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        // Undoes what the mission turned on: the button goes back to JUMP, both sweepers are
        // silenced, both triggers are turned off, control and movement are locked, and the sniff
        // target is cleared.
        InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
        context.Opponent.anim.SetBool("Sweeping", false);
        context.Opponent.GetComponent<AudioSource>().enabled = false;
        Victim.anim.SetBool("Sweeping", false);
        Victim.GetComponent<AudioSource>().enabled = false;

        BarkTrigger.gameObject.SetActive(false);
        BarkTrigger.detected = false;
        DigTrigger.gameObject.SetActive(false);
        DigTrigger.detected = false;
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        (context.Player as PlayerController).sniffTarget = null;

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume);
        context.state = state;
        // The next state's PreEntry runs at once, while its Entry waits for the win dialogue or
        // the fade.
        context.state.PreEntry();

        if (context.Win)
        {
            // On a win, dialogue 19 is shown with the arguments 19, 19 and 2, then the screen
            // fades to black over 1 s, and only after that does the next state enter.
            DialogueComic.instance.DisplayDialogue(context.dialogue, 19, 19, 2, () =>
            {
                Fader.instance.Fade(Color.black, 1, false, () =>
                {
                    context.state.Entry();
                });
            });
        }
        else
        {
            if (fade)
            {
                Fader.instance.Fade(Color.black, 1, false, () =>
                {
                    context.state.Entry();
                });
            }
            else
            {
                // Without a fade, the next state enters in the same frame.
                context.state.Entry();
            }
        }
    }

    public override void OnTriggerEnter(Collider col)
    {
    }
}
