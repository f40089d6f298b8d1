/*
 * Runs a stealth level past two sweepers, the opponent and Victim. Each frame it checks the finish
 * line, sets the main button, starts an attack when a sweeper detects the player, and handles
 * barking and digging. Barking after the bark dialogue sends Victim away along VictimRoute.
 * Digging inside DigTrigger moves the first point of OpponentRoute to the player and sends the
 * opponent there, and once the opponent is near that point again it returns to sweeping. Exit goes
 * to results, shows a win or loss dialogue, then resets triggers and positions behind a fade.
 */
using UnityEngine;
using System.Collections;

public class NewMission_02_2_Extension : MissionExtension
{


    public Entity Victim;
    public Transform VictimStart;
    public Transform VictimEnd;

    public Transform VictimRoute;
    public Transform OpponentRoute;

	public Collider FinishLine;
    public PlayerDetector BarkTrigger;
    public PlayerDetector DigTrigger;

    public GameObject JumpButton;
    public GameObject DigButton;

    /// <summary>
    /// delay1 is the wait before the player's damage animation. delay2 and delay3 follow before the
    /// attack ends, and all of them run under timeScale.
    /// </summary>
    public float delay1 = 0.25f;
	public float delay2 = 1.5f;
    public Vector3 handSocketPos;
    public Vector3 handSocketRoll;
    public float timeScale = 1;
    public float delay3;
    /// <summary>
    /// Reset to 10 and 0 on exit; nothing shown here reads them.
    /// </summary>
    public float sneakTimer = 10;
    public float detectionValue;

    /// <summary>
    /// Takes the context from the given state.
    /// </summary>
    public NewMission_02_2_Extension(MissionState state) : this(state.context)
    { }

    public NewMission_02_2_Extension(MissionContext context)
    {
        this.context = context;
    }
    
    public override void PreEntry()
    {
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;

        // Switched on again because a completed bark switches it off.
        BarkTrigger.gameObject.SetActive(true);

        Victim.transform.position = VictimStart.position;
        Victim.transform.rotation = VictimStart.rotation;
        Victim.SetMovement(MovementBase.CreateIdle());

        context.Opponent.HandSocket.gameObject.SetActive(true);
        Victim.HandSocket.gameObject.SetActive(true);
    }

    public override void Entry()
    {

        context.gizmoColor = Color.blue;

        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () => {
            GMRewrite.canChangeControl = true;
            context.Player.canMove = true;

            context.Opponent.anim.SetBool("Sweeping", true);
            context.Opponent.GetComponent<AudioSource>().enabled = true;
            Victim.anim.SetBool("Sweeping", true);
            Victim.GetComponent<AudioSource>().enabled = true;
        });


    }

    /// <summary>
    /// False until the first bark-trigger dialogue has been shown. The exit fade resets it.
    /// </summary>
    bool barkConversationComplete;

    public override void UpdateExtension()
    {
        if (FinishLine.bounds.Intersects(context.Player.ccont.bounds))
        {
            context.Win = true;
            Exit();
            return;
        }

        // Called every frame with DigTrigger's current detection, so the main button follows the
        // player in and out of the dig area.
        InputController.instance.ChangeMainButton(DigTrigger.detected, InputController.MainButtonType.DIG, InputController.MainButtonType.JUMP);

        // Disabling the capsule collider and clearing detected stops the same attack from starting
        // again on the next frame. The exit fade re-enables the collider.
        if (context.Opponent.GetComponent<PlayerDetector>().detected)
        {
            StartCoroutine(SweeperAttack(context.Opponent));
            context.Opponent.GetComponent<CapsuleCollider>().enabled = false;
            context.Opponent.GetComponent<PlayerDetector>().detected = false;
        }

        if (Victim.GetComponent<PlayerDetector>().detected)
        {
            StartCoroutine(SweeperAttack(Victim));
            Victim.GetComponent<CapsuleCollider>().enabled = false;
            Victim.GetComponent<PlayerDetector>().detected = false;
        }

        if (BarkTrigger.detected)
        {
            // detected is not cleared after the dialogue, so while the player stays inside, later
            // frames wait for the current character to bark.
            if (barkConversationComplete)
            {
                if (GMRewrite.currentCharacter.anim.GetBool("Barking"))
                {
                    BarkTrigger.gameObject.SetActive(false);
                    BarkTrigger.detected = false;
                    StartCoroutine(FreakOut());
                }
            }
            else
            {
                DialogueComic.instance.DisplayDialogue(context.dialogue, 13, ()=> { });
                barkConversationComplete = true;
            }
		}

        // Requires both a dig input and presence in DigTrigger. The trigger is then switched off,
        // so this fires once per run.
        if (context.Player.GetComponent<PlayerController>().digTick && DigTrigger.detected)
        {
            DigTrigger.gameObject.SetActive(false);
            DigTrigger.detected = false;
            // Moving the route's first point to the player makes the opponent's patrol start at
            // the dig spot.
            OpponentRoute.GetChild(0).position = context.Player.transform.position;
            print("startCleanup");
            StartCoroutine(Cleanup());
        }

        // While the opponent is sweeping this never fires. After Cleanup stops the sweeping,
        // coming within 4 units of the first route point puts it back to idle sweeping.
        if (Vector3.Distance(context.Opponent.transform.position, OpponentRoute.GetChild(0).position) < 4 && !context.Opponent.anim.GetBool("Sweeping"))
        {
            context.Opponent.HandSocket.gameObject.SetActive(true);
            context.Opponent.SetMovement(MovementBase.CreateIdle());
            context.Opponent.anim.SetBool("Sweeping", true);
            context.Opponent.GetComponent<AudioSource>().enabled = true;
        }
    }

    /// <summary>
    /// Always ends in a loss. WaitForSeconds uses scaled time, so with timeScale 0.5 a delay1 of
    /// 0.25 lasts 0.5 real seconds.
    /// </summary>
    IEnumerator SweeperAttack(Entity e)
    {
        Time.timeScale = timeScale;
        context.Player.canMove = false;
        e.transform.LookAt(context.Player.transform);
        // Keeps only the yaw of LookAt so the sweeper stays upright.
        e.transform.localEulerAngles = new Vector3(0, e.transform.localEulerAngles.y, e.transform.localEulerAngles.z);
        e.anim.SetBool("Sweeping", true);
        e.GetComponent<AudioSource>().enabled = false;
        e.anim.SetBool("SweepAttack", true);

        yield return new WaitForSeconds(delay1);


        context.Player.anim.SetTrigger("TakeDamageR");

        yield return new WaitForSeconds(delay2);
        yield return new WaitForSeconds(delay3);
        e.anim.SetBool("SweepAttack", false);
        Time.timeScale = 1;

        context.Win = false;
        Exit();
    }
    
    /// <summary>
    /// After 0.1 seconds and dialogue 16, the opponent stops sweeping and patrols OpponentRoute
    /// once, without looping.
    /// </summary>
    IEnumerator Cleanup() {
        yield return new WaitForSeconds(0.1f);
        DialogueComic.instance.DisplayDialogue(context.dialogue, 16, () => {
            context.Opponent.HandSocket.gameObject.SetActive(false);
            var patrol = MovementBase.CreatePatrol();
            patrol.horizontalOffset = 0;
            patrol.runDistanceThreshold = 100;
            patrol.deadzone = 3;
            patrol.direction = true;
            patrol.looping = false;
            patrol.SetWaypoints(OpponentRoute);
            context.Opponent.anim.SetBool("Sweeping", false);
            context.Opponent.GetComponent<AudioSource>().enabled = false;
            context.Opponent.SetMovement(patrol);
        });
    }

    /// <summary>
    /// Stops the player's walk and run flags, waits 3 seconds and shows dialogue 15. Victim then
    /// stops sweeping and leaves along VictimRoute.
    /// </summary>
    IEnumerator FreakOut()
    {
        context.Player.walking = context.Player.running =  false;
        yield return new WaitForSeconds(3);
        DialogueComic.instance.DisplayDialogue(context.dialogue, 15, () => {
            Victim.HandSocket.gameObject.SetActive(false);
            var patrol = MovementBase.CreatePatrol();
            patrol.horizontalOffset = 0;
            patrol.runDistanceThreshold = 0;
            patrol.deadzone = 15;
            patrol.direction = true;
            patrol.looping = false;
            patrol.SetWaypoints(VictimRoute);
            Victim.anim.SetBool("Sweeping", false);
            Victim.GetComponent<AudioSource>().enabled = false;
            Victim.SetMovement(patrol);
        });
    }
    
    public override void Exit()
    {
         // Does not check exited. It always targets a results state.
         ExitToState(new ResultsMissionState(context));
    }

    public override void ExitToState(MissionState state, bool fade)
    {
        // An in-progress target is swapped for results, so this exit never lands back in gameplay.
        if (state is InProgressState) state = new ResultsMissionState(context);
        context.Opponent.anim.SetBool("Sweeping", false);
        context.Opponent.GetComponent<AudioSource>().enabled = false;
        Victim.anim.SetBool("Sweeping", false);
        Victim.GetComponent<AudioSource>().enabled = false;
        DigTrigger.gameObject.SetActive(false);
        BarkTrigger.detected = false;
        detectionValue = 0;
        sneakTimer = 10;

        GMRewrite.canChangeControl = true;
        context.Player.canMove = true;

        context.Player.GetComponent<PlayerController>().sniffTarget = null;

        // Set before the dialogue so the fade callback enters this state.
        context.state = state;

        // Dialogue 12 after a win, 10 after a loss.
        int index = context.Win ? 12 : 10;
        DialogueComic.instance.DisplayDialogue(context.dialogue, index, () => {
            Fader.instance.Fade(Color.black, 1f, false, () => {
                context.state.Entry();
                // Colliders, DigTrigger, the bark flag and Victim's pose are restored after the
                // next state's Entry, behind the black fade.
                context.Opponent.GetComponent<CapsuleCollider>().enabled = true;
                Victim.GetComponent<CapsuleCollider>().enabled = true;
                DigTrigger.gameObject.SetActive(true);
                barkConversationComplete = false;
                
                Victim.transform.position = VictimEnd.position;
                Victim.transform.rotation = VictimEnd.rotation;
            });
        });
    }
    /// <summary>
    /// Empty override, so the base trigger handling does not run for this mission.
    /// </summary>
    public override void OnTriggerEnter(Collider col){  }
}
