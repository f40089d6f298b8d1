/*
 * Runs a bus mission built around a rhythm game: the player rides inside a bus that loops along a
 * path while the camera shakes, and must clear three game stages in turn. Each stage arms a
 * percentage action that sets its flag and a time action that calls the next stage method, which
 * checks that flag. A pass plays an exterior bus shot and walks the player forward along a spline;
 * a miss adds a strike and repeats the stage. Three strikes start the crash scene, and clearing
 * stage three starts the driver attack. Both end in an exit that restores what PreEntry saved.
 */
using System.Collections;
using GuitarHero;
using UnityEngine;

public class New_Main6Extension : MissionExtension
{
    #region Variables

    private const float height = 8f;

    private struct StoredValues
    {
        public Vector3 pos;
        public Quaternion rot;
    }

    public GH_Manager game;

    [Space(height)]
    public GameObject[] RestoreAfter = new GameObject[0];

    /// <summary>
    /// Active flags of RestoreAfter, captured by PreEntry and reapplied by Restore, index for
    /// index.
    /// </summary>
    private bool[] wasActive = new bool[0];

    public GameObject WorldFencesContainer;
    public GameObject WorldTreesContainer;

    public Vector2 cameraShakeMinMaxTime = new Vector2(2, 5);
    public Vector2 cameraShakeMinMaxMag = new Vector2(0.1875f, 0.3125f);

    public GameObject interiorBusContainer;
    public GameObject interiorBus;
    public BezierSpline interiorPath;

    public Rigidbody[] Fences = new Rigidbody[0];

    [Space(height)]
    public GameObject exteriorBus;

    [Space(height)]
    public float interiorBusSpeed = 35f;

    public float exteriorBusSpeed = 35f;

    public M6_ExtBusCamPos[] possiblePoints;
    public M6_ExtBusCamPos crashPoint;

    /// <summary>
    /// Starting fence poses, captured on the first PreEntry only and used by ResetFences.
    /// </summary>
    private StoredValues[] stored = new StoredValues[0];

    [Space(height)]
    public BezierSpline[] playerSplines;

    public BezierSpline[] cameraSplines;

    public Transform AttackPosition;

    public Transform FrankAttackPosition;

    [Space(height)]
    public Entity[] passengers;

    /// <summary>
    /// Camera mode active before the mission; it is put back on exit.
    /// </summary>
    private BaseCameraMode bcm;
    /// <summary>
    /// shakeTimer counts up to shakeTime, and both start at 0, so the first update shakes right
    /// away.
    /// </summary>
    private float shakeTimer;
    private float shakeTime;
    /// <summary>
    /// Fraction of interiorPath already covered, wrapped to 0..1.
    /// </summary>
    private float interiorTimer;

    /// <summary>
    /// first, second and third are set when their stage reaches its percentage mark. played marks
    /// that the current stage's cut-scene has already run, so a retried stage skips it.
    /// </summary>
    private bool first;
    private bool second;
    private bool third;
    private bool played;

    private bool moving = true;

    #endregion Variables

    public New_Main6Extension(MissionState state) : this(state.context)
    {
    }

    public New_Main6Extension(MissionContext context)
    {
        this.context = context;
    }

    /// <summary>
    /// Puts the player and camera inside the interior bus and swaps the player's movement for idle.
    /// It also saves the camera mode and the RestoreAfter flags, stops city spawning and fades
    /// music down.
    /// </summary>
    public override void PreEntry()
    {
        GMRewrite.canChangeControl = false;
        base.PreEntry();
        //storing fence positions
        if (stored == null || stored.Length <= 0)
        {
            stored = new StoredValues[Fences.Length];
            for (int i = 0; i < Fences.Length; i++)
            {
                stored[i].pos = Fences[i].transform.position;
                stored[i].rot = Fences[i].transform.rotation;
            }
        }
        ResetFences();

        //set player position
        context.Player.transform.SetParent(interiorBus.transform);
        CameraRewrite.instance.transform.SetParent(interiorBus.transform);

        context.Player.canMove = false;
        context.StoreMovement(context.Player.movement);
        context.Player.SetMovement(MovementBase.CreateIdle(false));
        context.Player.transform.position = context.PlayerStart.position;
        context.Player.transform.rotation = context.PlayerStart.rotation;

        //change camera mode
        bcm = CameraRewrite.instance.GetCameraMode;
        CameraRewrite.instance.SetMovementMode(null);

        CameraRewrite.instance.transform.position = cameraSplines[0].GetPoint(0);
        // Aims from the first camera spline's start at a point 3 units above the center of the
        // player's ccont.
        Vector3 AB = ((context.Player.transform.position + context.Player.ccont.center) + (Vector3.up * 3) - CameraRewrite.instance.transform.position).normalized;
        CameraRewrite.instance.transform.rotation = Quaternion.LookRotation(AB, Vector3.up);

        //store restore positions for after mission
        wasActive = new bool[RestoreAfter.Length];
        for (int i = 0; i < RestoreAfter.Length; i++)
        {
            wasActive[i] = RestoreAfter[i].activeSelf;
            RestoreAfter[i].SetActive(false);
        }

        // Clearing the flags lets a re-entered mission start again from stage one.
        first = second = third = played = false;

        moving = true;

        interiorBus.SetActive(true);
        exteriorBus.SetActive(false);

        CityPopulationManager[] cpms = CityPopManTracker.instance.GetAll();
        for (int i = 0; i < cpms.Length; i++)
        {
            cpms[i].canSpawn = false;
            cpms[i].ReturnAllCitzens();
        }

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
    }

    public override void Entry()
    {
        context.gizmoColor = Color.blue;

        // The music, the game and stage one start only from this dialogue callback.
        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () =>
        {
            AudMgr.PlayBGM(context.MissionSong);
            AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
            GMRewrite.canChangeControl = true;
            game.gameObject.SetActive(true);
            First();
        });
    }

    /// <summary>
    /// Runs every frame. It mirrors the global pause onto the game, its audio and Time.timeScale,
    /// shakes the camera at random cameraShakeMinMaxTime intervals, and moves the interior bus
    /// while moving is set.
    /// </summary>
    public override void UpdateExtension()
    {
        if (GMRewrite.paused)
        {
            game.playing = false;
            game.source.Pause();
            Time.timeScale = 0;
        }
        else
        {
            game.playing = true;
            game.source.UnPause();
            Time.timeScale = 1;
        }
        // With timeScale 0, deltaTime is 0, so the shake timer and the bus loop both stop during a
        // pause.
        shakeTimer += Time.deltaTime;
        if (shakeTimer > shakeTime)
        {
            Shake();
            shakeTime = Random.Range(cameraShakeMinMaxTime.x, cameraShakeMinMaxTime.y);
            shakeTimer = 0f;
        }

        if (moving)
        {
            MoveInterior();
        }
    }

    private void MoveInterior()
    {
        // The share of the path covered per second is speed over length: a 350-unit path at speed
        // 35 gives 0.1, which is one lap every 10 s. The length is measured again each frame.
        float rate = (1 / (interiorPath.getApproximateLength(100) / interiorBusSpeed));
        interiorTimer += rate * Time.deltaTime;
        // Wrapping to 0..1 makes the bus loop the path without end.
        interiorTimer %= 1;
        interiorBusContainer.transform.position = interiorPath.GetPoint(interiorTimer);
        interiorBusContainer.transform.position = interiorPath.GetPoint(interiorTimer);
        interiorBusContainer.transform.rotation = Quaternion.LookRotation(interiorPath.GetDirection(interiorTimer), Vector3.up);
    }

    private void Shake()
    {
        StartCoroutine(shakeBus());
    }

    /// <summary>
    /// Shakes the camera for 0.125 to 0.5 s. BusInMotion turns on at half that duration and turns
    /// off twice the duration later, so for 0.4 s it is on at 0.2 s and off at 1.0 s.
    /// </summary>
    private IEnumerator shakeBus()
    {
        float dur = Random.Range(0.125f, 0.5f);
        float mag = UnityEngine.Random.Range(cameraShakeMinMaxMag.x, cameraShakeMinMaxMag.y);
        CameraRewrite.instance.Shake(dur, mag);

        yield return new WaitForSeconds(dur / 2);
        foreach (var e in passengers)
        {
            e.anim.SetBool("BusInMotion", true);
        }
        yield return new WaitForSeconds(dur * 2);

        foreach (var e in passengers)
        {
            e.anim.SetBool("BusInMotion", false);
        }

        yield return null;
    }

    /// <summary>
    /// The PERCENTAGE action at 0.5 sets first, and the TIME action at 1.0 calls Second, which then
    /// judges whether first was reached.
    /// </summary>
    private void First()
    {
        game.StopGame();
        game.CreateAction(0.5f, () =>
        {
            first = true;
        }, GH_Action.ActionType.PERCENTAGE);
        game.CreateAction(1.0f, Second, GH_Action.ActionType.TIME);
        game.StartGame();
    }

    /// <summary>
    /// On a pass, arms stage two's actions and then restarts the game. If the cut-scene has not run
    /// yet, it first hides the game and input, shows a bus shot and walks the player along spline
    /// 0. On a miss, adds a strike and either crashes on the third strike or retries stage one
    /// through First.
    /// </summary>
    public void Second()
    {
        game.StopGame();

        if (first)
        {
            // Reaching 0.75 clears played, so Third will play its own cut-scene.
            game.CreateAction(0.75f, () => { second = true; played = false; }, GH_Action.ActionType.PERCENTAGE);
            game.CreateAction(1.0f, Third, GH_Action.ActionType.TIME);
            if (played)
            {
                game.StartGame();
            }
            else
            {
                game.gameObject.SetActive(false);
                InputController.instance.gameObject.SetActive(false);
                MoveBusRandomly(() =>
                {
                    MovePlayer(0, () =>
                    {
                        game.gameObject.SetActive(true);
                        InputController.instance.gameObject.SetActive(true);
                        game.StartGame();
                    });
                });
                // played is set at once, while the cut-scene coroutines still run. A later retry
                // of stage two, reached when Third calls Second after a miss, finds played true
                // and skips the cut-scene.
                played = true;
            }
        }
        else
        {
            game.AddStrike();
            if (game.ThreeStrikes())
            {
                game.StopGame();
                Crash();
            }
            else
            {
                First();
            }
        }
    }

    /// <summary>
    /// Follows the same pattern one stage on: a 0.9 mark sets third, the TIME action calls End, and
    /// the cut-scene walks spline 1. A miss here means stage two's mark was not reached, and Second
    /// replays stage two because first is still set.
    /// </summary>
    public void Third()
    {
        game.StopGame();
        if (second)
        {
            game.CreateAction(0.9f, () => { third = true; played = false; }, GH_Action.ActionType.PERCENTAGE);
            game.CreateAction(1.0f, End, GH_Action.ActionType.TIME);
            if (played)
            {
                game.StartGame();
            }
            else
            {
                game.gameObject.SetActive(false);
                InputController.instance.gameObject.SetActive(false);
                MoveBusRandomly(() =>
                {
                    MovePlayer(1, () =>
                    {
                        game.gameObject.SetActive(true);
                        InputController.instance.gameObject.SetActive(true);
                        game.StartGame();
                    });
                });
                played = true;
            }
        }
        else
        {
            game.AddStrike();
            if (game.ThreeStrikes())
            {
                game.StopGame();
                Crash();
            }
            else
            {
                Second();
            }
        }
    }

    /// <summary>
    /// On a pass, plays the last bus shot and the walk along spline 2, marks the win and starts the
    /// attack. On a miss, strikes and replays stage three through Third, which skips the cut-scene
    /// already played.
    /// </summary>
    public void End()
    {
        if (third)
        {
            game.gameObject.SetActive(false);
            InputController.instance.gameObject.SetActive(false);
            MoveBusRandomly(() =>
            {
                MovePlayer(2, () =>
                {
                    context.Win = true;
                    AttackDriver();
                });
            });
        }
        else
        {
            game.AddStrike();
            if (game.ThreeStrikes())
            {
                game.StopGame();
                Crash();
            }
            else
            {
                Third();
            }
        }
    }

    private void MoveBusRandomly(System.Action act)
    {
        // Integer Random.Range leaves out the upper bound, so any index from 0 to Length-1 can be
        // picked; possiblePoints must not be empty.
        int busSpot = Random.Range(0, possiblePoints.Length);
        MoveBus(possiblePoints[busSpot], act);
    }

    private void MoveBus(M6_ExtBusCamPos pos, System.Action act)
    {
        interiorBus.SetActive(false);
        exteriorBus.SetActive(true);

        StartCoroutine(showBus(pos, act, 0));
    }

    /// <summary>
    /// This overload hides fences and trees after the callback.
    /// </summary>
    private IEnumerator showBus(M6_ExtBusCamPos pos, System.Action act, float waitAdditionalTime)
    {
        return showBus(pos, act, waitAdditionalTime, true);
    }

    /// <summary>
    /// Drives the exterior bus along the whole busSpline of pos. The camera is detached with its
    /// world pose kept, stays at cameraPoint and turns to follow the bus. The tire screech plays
    /// once, on the first frame past halfway. On arrival the camera is reparented, act runs, and
    /// fences and trees are hidden if asked. Only then does the extra wait elapse.
    /// </summary>
    private IEnumerator showBus(M6_ExtBusCamPos pos, System.Action act, float waitAdditionalTime, bool hidefences)
    {
        WorldFencesContainer.SetActive(true);
        WorldTreesContainer.SetActive(true);

        Transform parent = CameraRewrite.instance.transform.parent;
        CameraRewrite.instance.transform.SetParent(null, true);

        M6_ExtBusCamPos camPos = pos;
        var spline = camPos.busSpline;
        var progress = 0f;
        var rate = (1 / (spline.getApproximateLength(100) / exteriorBusSpeed));
        exteriorBus.transform.position = spline.GetPoint(0f);
        exteriorBus.transform.rotation = Quaternion.LookRotation(spline.GetDirection(0f), Vector3.up);

        CameraRewrite.instance.transform.position = camPos.cameraPoint.transform.position;
        Vector3 AB = (exteriorBus.transform.position - CameraRewrite.instance.transform.position).normalized;
        CameraRewrite.instance.transform.rotation = Quaternion.LookRotation(AB, Vector3.up);

        bool screech = false;

        while (progress < 1)
        {
            progress += rate * Time.deltaTime;
            exteriorBus.transform.position = spline.GetPoint(progress);
            exteriorBus.transform.rotation = Quaternion.LookRotation(spline.transform.TransformDirection(spline.GetDirection(progress)), Vector3.up);

            if (progress > 0.5f && !screech)
            {
                screech = true;
                AudMgr.PlaySFX(AudMgr.instance.tireScreech);
            }
            AB = (exteriorBus.transform.position - CameraRewrite.instance.transform.position).normalized;
            CameraRewrite.instance.transform.rotation = Quaternion.LookRotation(AB, Vector3.up);
            yield return null;
        }
        // Snaps to the end because the loop can overshoot progress past 1.
        exteriorBus.transform.position = spline.GetPoint(1f);
        exteriorBus.transform.rotation = Quaternion.LookRotation(spline.transform.TransformDirection(spline.GetDirection(1f)), Vector3.up);

        CameraRewrite.instance.transform.SetParent(parent);

        // act runs before the fences are hidden. The crash path passes hidefences false so the
        // fences stay for its physics.
        act();

        if (hidefences)
        {
            WorldFencesContainer.SetActive(false);
            WorldTreesContainer.SetActive(false);
        }

        yield return new WaitForSeconds(waitAdditionalTime);
    }

    /// <summary>
    /// Switches back to the interior bus and walks the player along playerSplines[i] while the
    /// camera follows cameraSplines[i]; both arrays need an entry for index i.
    /// </summary>
    private void MovePlayer(int i, System.Action act)
    {
        interiorBus.SetActive(true);
        exteriorBus.SetActive(false);

        StartCoroutine(move(i, act));
    }

    private IEnumerator move(int i, System.Action act)
    {
        var spline = playerSplines[i];
        var camSpline = cameraSplines[i];

        context.Player.transform.position = spline.GetPoint(0f);

        CameraRewrite.instance.transform.position = camSpline.GetPoint(0f);
        Vector3 AB = (context.Player.transform.position + context.Player.ccont.center - CameraRewrite.instance.transform.position).normalized;
        CameraRewrite.instance.transform.rotation = Quaternion.LookRotation(AB, Vector3.up);

        var progress = 0f;
        // Path length over max speed, halved: a 10-unit path at max speed 5 takes one second to
        // walk.
        var time = (spline.getApproximateLength(100) / context.Player.Speed.maxValue) / 2;
        while (progress < 1)
        {
            progress += Time.deltaTime / time;

            // Speed is held at half of maxValue during the walk and set to 0 on arrival.
            context.Player.Speed.currentValue = context.Player.Speed.maxValue / 2;

            context.Player.transform.position = spline.GetPoint(progress);
            // The spline direction goes through interiorBusContainer's TransformDirection before
            // the rotation is built.
            context.Player.transform.rotation = Quaternion.LookRotation(interiorBusContainer.transform.TransformDirection(spline.GetDirection(progress)), Vector3.up);

            CameraRewrite.instance.transform.position = camSpline.GetPoint(progress);

            AB = (context.Player.transform.position + context.Player.ccont.center - CameraRewrite.instance.transform.position).normalized;
            CameraRewrite.instance.transform.rotation = Quaternion.LookRotation(AB, Vector3.up);
            yield return null;
        }
        CameraRewrite.instance.transform.position = camSpline.GetPoint(1f);
        context.Player.transform.position = spline.GetPoint(1f);
        context.Player.transform.rotation = Quaternion.LookRotation(interiorBusContainer.transform.TransformDirection(spline.GetDirection(1f)), Vector3.up);

        context.Player.Speed.currentValue = 0;
        // A short pause after arriving before act resumes the game or starts the attack.
        yield return new WaitForSeconds(0.33f);

        act();
        yield return null;
    }

    private void AttackDriver()
    {
        StartCoroutine(attack());
    }

    /// <summary>
    /// Turns the camera toward the midpoint between the two ccont centers without moving it: AB
    /// runs from player to opponent, so opponent center minus AB/2 is that midpoint. The player
    /// then stands at AttackPosition, turned a further 45° about Y for IDs 1 and 2, or stands at
    /// FrankAttackPosition for IDs 5 to 7. Both triggers fire, and Exit follows 2.25 s later.
    /// </summary>
    private IEnumerator attack()
    {
        Vector3 AB = (context.Opponent.transform.position + context.Opponent.ccont.center - (context.Player.transform.position + context.Player.ccont.center));
        Vector3 AC = context.Opponent.transform.position + context.Opponent.ccont.center - (AB / 2) - CameraRewrite.instance.transform.position;
        CameraRewrite.instance.transform.rotation = Quaternion.LookRotation(AC.normalized, Vector3.up);

        InputController.instance.gameObject.SetActive(true);

        context.Player.transform.position = AttackPosition.position;
        int id = context.Player.GetEntityID();
        bool smallDog = (id == 1 || id == 2);
        Quaternion rotation = AttackPosition.rotation;
        if (smallDog)
        {
            rotation = AttackPosition.rotation * Quaternion.Euler(Vector3.up * 45);
        }
        bool frank = (id == 5 || id == 6 || id == 7);
        if (frank)
        {
            rotation = FrankAttackPosition.rotation;
            context.Player.transform.position = FrankAttackPosition.position;
        }
        context.Player.transform.rotation = rotation;

        context.Player.anim.SetTrigger("AttackBus");
        context.Opponent.anim.SetTrigger("TakeDownBus");

        yield return new WaitForSeconds(2.25f);

        Exit();
    }

    public void Crash()
    {
        StartCoroutine(CinematicFinish());
    }

    /// <summary>
    /// Shows fences and trees and makes the fence rigidbodies dynamic, then waits one frame before
    /// the bus drives the crashPoint spline with the fences kept. On arrival the bus gets physics,
    /// a forward speed of a third of exteriorBusSpeed (about 11.7 at 35) and a torque of
    /// exteriorBusSpeed times 5000 about world X. The mission then exits and the player's health is
    /// set to 0.
    /// </summary>
    private IEnumerator CinematicFinish()
    {
        GMRewrite.canChangeControl = false;
        WorldFencesContainer.SetActive(true);
        WorldTreesContainer.SetActive(true);
        ActivateFences();

        yield return null;

        interiorBus.SetActive(false);
        exteriorBus.SetActive(true);

        // Yielding on the inner coroutine keeps this one alive until the bus shot ends.
        yield return StartCoroutine(showBus(crashPoint, () =>
        {
            AudMgr.PlaySFX(AudMgr.instance.MedImpactDebris);
            Rigidbody rb = exteriorBus.GetComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.velocity = exteriorBus.transform.forward * (exteriorBusSpeed / 3);
            rb.AddTorque(Vector3.right * exteriorBusSpeed * 5000, ForceMode.VelocityChange);
            Exit();
            (context.Player as PlayerController).killable = false;
            context.Player.Health.currentValue = 0;
        }, 0, false));
    }

    public override void Exit()
    {
        Exit(true);
    }

    /// <summary>
    /// Does nothing once the base class's exited flag is set; otherwise it passes the current
    /// context.state to the base ExitToState.
    /// </summary>
    public override void Exit(bool fade)
    {
        if (!exited)
        {
            print("Exiting");
            base.ExitToState(context.state, fade);
        }
    }

    /// <summary>
    /// Control, parenting, the game, spawning and music are reset at once. The restoring work in
    /// act runs after a fade to black, or right away without one, and ends by entering the new
    /// state.
    /// </summary>
    public override void ExitToState(MissionState state, bool fade)
    {
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        context.Player.transform.SetParent(null);
        CameraRewrite.instance.transform.SetParent(null, true);

        game.StopGame();
        game.ResetStrikes();
        game.ResetActions();
        game.gameObject.SetActive(false);

        CityPopulationManager[] cpms = CityPopManTracker.instance.GetAll();
        for (int i = 0; i < cpms.Length; i++)
        {
            cpms[i].canSpawn = true;
        }
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);

        context.state = state;
        System.Action act = () =>
        {
            Restore();
            ResetFences();
            moving = false;
            // Gives back the movement saved in PreEntry and the camera mode held in bcm.
            context.Player.SetMovement(context.RestoreMovement());
            CameraRewrite.instance.SetMovementMode(bcm);
            bcm = null;
            context.Opponent.anim.SetBool("OnBusDriveCrazy", false);
            context.Player.anim.SetTrigger("ResetAnimations");
            context.Opponent.anim.SetTrigger("ResetAnimations");
            AudMgr.PauseBGM(false);
            context.state.Entry();
        };
        if (fade)
        {
            Fader.instance.Fade(Color.black, 1, false, act);
        }
        else
        {
            act();
        }
    }

    private void ActivateFences()
    {
        for (int i = 0; i < Fences.Length; i++)
        {
            Fences[i].isKinematic = false;
        }
    }

    /// <summary>
    /// Each fence returns to its stored pose and is made kinematic again; stored must have an entry
    /// for every fence.
    /// </summary>
    private void ResetFences()
    {
        for (int i = 0; i < Fences.Length; i++)
        {
            Fences[i].transform.position = stored[i].pos;
            Fences[i].transform.rotation = stored[i].rot;
            Fences[i].isKinematic = true;
        }
    }

    /// <summary>
    /// Needs wasActive from PreEntry, holding at least RestoreAfter.Length entries.
    /// </summary>
    private void Restore()
    {
        for (int i = 0; i < RestoreAfter.Length; i++)
        {
            RestoreAfter[i].SetActive(wasActive[i]);
        }
    }

    public override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col);
    }
}
