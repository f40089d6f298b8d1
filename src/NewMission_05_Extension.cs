/*
 * Runs a timed bomb mission as a Unity mission extension: the player searches for briefcase bombs
 * in a top-down view, escorts an NPC, and finally carries a last bomb to a placement point before
 * a countdown runs out. PreEntry saves the player's control, camera and sniff settings and swaps
 * in mission values, then builds two opponent patrol movements that hand control back and forth.
 * Entry runs the intro dialogue and starts the countdown, and UpdateExtension drives every
 * trigger, the lockdown, the wires and the win check once per frame. Coroutines handle defusing,
 * shocking the opponent and detonation, and ExitToState undoes PreEntry's changes.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class NewMission_05_Extension : MissionExtension {
    // Tweakables
    [Header("Settings")]
    public float topDownCameraDistance = 10.0f;
    /// <summary>
    /// Holds the camera's distanceUp from before the mission; -1 means nothing is stored, so
    /// PreEntry only saves it on the first entry and a re-entry cannot overwrite the real value
    /// with the mission's own.
    /// </summary>
    float storedCameraDistance = -1.0f;
    public float bonusTime = 30.0f;

    public float sniffMoveRate;
    /// <summary>
    /// Saved sniffMoveRate and control method; they use the same -1 sentinel as
    /// storedCameraDistance and are reset to -1 when ExitToState restores them.
    /// </summary>
    float storedSniffMoveRate = -1.0f;
    int storedMovement = -1;

    /// <summary>
    /// Index into GMRewrite.unlockedCharacters that OnMissionCompleted sets to true.
    /// </summary>
    private static int CHLOE_ID = 4;

    // Globals
    int OpponentHealth, AttackCounter;
    /// <summary>
    /// Countdown in seconds; it only ticks while countdownStart is true, and Defuse pauses it by
    /// clearing that flag.
    /// </summary>
    private float timer;
    /// <summary>
    /// RestoreAfterStatus is filled in PreEntry and read back in ExitToState, so ExitToState relies
    /// on PreEntry having run first for the same RestoreAfter array.
    /// </summary>
    private bool[] RestoreAfterStatus = null; private bool countdownStart = false;
    [Header("Objects")]
    public GameObject[] RestoreAfter = null;
    public Entity Escort = null;
    public Transform EscortOrigin = null, EscortWaitPoint = null;
    public GameObject woodenBeamsParent = null;
    /// <summary>
    /// Caches the colliders under woodenBeamsParent on first read; beams added to that parent later
    /// are not picked up.
    /// </summary>
    private Collider[] wb = null;
    private Collider[] woodenBeams {
        get {
            if (wb == null) {
                wb = woodenBeamsParent.GetComponentsInChildren<Collider>();
            }
            return wb;
        }
        set { wb = value; }
    }
    public BriefcaseBomb[] briefcaseBombs;
    public BriefcaseBomb FinalBomb;
    public M05_Door[] doors;
    /// <summary>
    /// Index of the next briefcase to defuse; once it reaches briefcaseBombs.Length, the final bomb
    /// becomes the target.
    /// </summary>
    int currentBomb = -1;
    public GameObject GameplayUI = null;
    public BombUI2 BombUI;
    public GameObject[] BombUICounter = null;
    /// <summary>
    /// Particle systems that fire when the timer expires; PreEntry fills it with every briefcase's
    /// particles plus the final bomb's, and placing the final bomb replaces it with
    /// BlastZoneExplosions.
    /// </summary>
    private List<ParticleSystem> Explosions = new List<ParticleSystem>();
    // LockDown
    public GameObject NorthWest = null, NorthEast = null, SouthWest = null, SouthEast = null;

    // Private movement references
    private AI_PatrolMovement EscortPatrolReference = null, OpponentTargetingReference = null, OpponentAttackingReference = null;
    /// <summary>
    /// Both waypoint properties create an empty GameObject on first use and then reuse it, so the
    /// patrols can follow a point that is moved each time without spawning new objects.
    /// </summary>
    private Transform _escortWaypoint = null, _opponentWaypoint = null; private Transform escortWaypoint {
        get {
            if (_escortWaypoint == null) {
                _escortWaypoint = new GameObject("escortWaypoint").transform;
            }
            return _escortWaypoint;
        } set { _escortWaypoint = value; } }
    private Transform opponentWaypoint { get {
            if (_opponentWaypoint == null) {
                _opponentWaypoint = new GameObject("opponentWaypoint").transform;
            }
            return _opponentWaypoint;
        }
        set { _opponentWaypoint = value; } }

    // Setup particles
    [Header("Particles")]
    public ParticleSystem OpponentExplosions, BlastZoneExplosions;

    // Misc. Points
    public Transform BombOriginPoint;

    [Header("Colliders")]
    public Collider OpponentAttackCollider,
    DebrisDetector, EndgameDetector, SafeZone, BombPlacementPoint, BlastZone;
    /// <summary>
    /// Lazily fetched capsule on the Escort; its radius sets how close the player must be for the
    /// escort to count as following (10 at start, 50 while following).
    /// </summary>
    private CapsuleCollider _s; private CapsuleCollider EscortSphere {
            get {
                if (_s == null) {
                    _s = Escort.GetComponent<CapsuleCollider>();
                }
                return _s;
            }
            set { _s = value; }
        }
    public PlayerDetector SecurityDetector;
    public Collider[] ElectricWires;
    /// <summary>
    /// Lazily fetched detector on the Escort; UpdateExtension reads its detected flag to start or
    /// end following.
    /// </summary>
    private PlayerDetector _d; private PlayerDetector EscortDetector
        {
            get
            {
                if (_d == null)
                {
                    _d = Escort.GetComponent<PlayerDetector>();
                }
                return _d;
            }
            set { _d = value; }
        }
    // Unity built-ins & Updates
    public override void PreEntry() {
        base.PreEntry();

        // Cleared on every entry because Exit and ExitToState use Win to choose the fade colour,
        // whether the player dies, and whether daytime is set.
        context.Win = false;

        // Mission specific settings
        OpponentHealth = ElectricWires.Length;
        lockdown = false; following = false; finished = false; returning = false; countdownStart = false;
        EscortDetector.detected = false;
        shockWarning = false;
        currentBomb = 0;
        AttackCounter = 0;

        // Reset Colliders
        DebrisDetector.gameObject.SetActive(true);
        EndgameDetector.gameObject.SetActive(true);
        SecurityDetector.gameObject.SetActive(true);
        SafeZone.gameObject.SetActive(true);
        BombPlacementPoint.gameObject.SetActive(true);

        // Move NPCs to their initial positions
        Escort.transform.position = EscortOrigin.position;
        Escort.transform.rotation = EscortOrigin.rotation;
        // Starts small so the player must come close; UpdateExtension widens it to 50 once the
        // escort starts following.
        EscortSphere.radius = 10.0f;

        // When leaving, we will restore the active state of the things we are going to turn off in this substate
        RestoreAfterStatus = new bool[RestoreAfter.Length];
        // Saves each object's active state and then hides it, so ExitToState can put back exactly
        // what was active before the mission.
        for (int i = 0; i < RestoreAfter.Length; i++) {
            RestoreAfterStatus[i] = RestoreAfter[i].activeSelf;
            RestoreAfter[i].SetActive(false);
        }

        // The original player value is kept only if nothing is stored yet (sentinel below zero),
        // then the mission rate is applied.
        if (storedSniffMoveRate < 0) { storedSniffMoveRate = (context.Player as PlayerController).sniffMoveRate; }
        (context.Player as PlayerController).sniffMoveRate = this.sniffMoveRate;

        // Set Top-Down controls
        GMRewrite.canChangeControl = true;
        // canChangeControl is opened only around the switch to top-down controls and closed again,
        // so the player cannot change it during the intro; Entry opens it again after the
        // dialogue.
        if (storedMovement < 0) { storedMovement = GMRewrite._controlMethod; }
        GMRewrite.ChangeControlMethod((int)CMRewrite.TOP);
        GMRewrite.canChangeControl = false;

        // Set Top-down camera
        InputController.instance.TogglePadTiltUI(true);
        InputController.instance.ChangeMainButton(InputController.MainButtonType.DIG);
        InputController.instance.DigButton.interactable = false;
        // Same sentinel rule as the sniff rate: the normal camera height is saved once, then
        // replaced by topDownCameraDistance.
        if (storedCameraDistance < 0) { storedCameraDistance = CameraRewrite.instance.distanceUp; }
        CameraRewrite.instance.distanceUp = topDownCameraDistance;
        CameraRewrite.instance.GetCamera.orthographicSize = 15.0f;

        // Set music settings
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);

        // Cleared first so repeated entries do not pile up duplicate particle systems.
        Explosions.Clear();
        for (int i = 0; i < briefcaseBombs.Length; i++)
            Explosions.Add(briefcaseBombs[i].particles);
        Explosions.Add(FinalBomb.particles);

        (context.Player as PlayerController).sniffTarget = briefcaseBombs[currentBomb].transform;

        // A bit of set up for NPC1 (Escort)
        AI_PatrolMovement attackingMove = MovementBase.CreatePatrol();
        OpponentAttackingReference = attackingMove;
        AI_PatrolMovement targetingMove = MovementBase.CreatePatrol();
        OpponentTargetingReference = targetingMove;

        // When the charge ends, the opponent retargets the player's live transform, so the next
        // approach follows the player wherever they moved.
        attackingMove.actionOnPoint.AddListener(delegate {
            context.Opponent.SetMovement(OpponentTargetingReference);
            OpponentTargetingReference.SetWaypoint(context.Player.transform);
        });
        attackingMove.horizontalOffset = 0;
        attackingMove.runDistanceThreshold = 100;
        attackingMove.slowDownTurn = false;
        attackingMove.slowDownClose = false;
        attackingMove.deadzone = 1;
        attackingMove.direction = true;
        attackingMove.looping = true;

        // On reaching the player, the charge point is set 10 units past the player along the flat
        // line from the opponent: with the player 20 units away, magnitude is 30, so the opponent
        // overshoots by 10.
        targetingMove.actionOnPoint.AddListener(delegate {
                context.Opponent.SetMovement(OpponentAttackingReference);
                AttackCounter++;

                Vector3 distToClose = context.Player.transform.position - context.Opponent.transform.position;
                // The height difference is dropped so the charge point stays level with the
                // opponent.
                distToClose.y = 0;
                float magnitude = distToClose.magnitude + 10;
                opponentWaypoint.position = context.Opponent.transform.position + distToClose.normalized * magnitude;
                OpponentAttackingReference.SetWaypoint(opponentWaypoint);
            }); targetingMove.horizontalOffset = 0;
        targetingMove.runDistanceThreshold = 100;
        targetingMove.slowDownTurn = false;
        targetingMove.slowDownClose = false;
        targetingMove.deadzone = 5;
        targetingMove.direction = true;
        targetingMove.looping = true;

        // The opponent may move but has no movement until the lockdown dialogue assigns the
        // targeting patrol.
        context.Opponent.canMove = true;
        context.Opponent.SetMovement(null);

        // Reset hides and deactivates every briefcase and re-enables its collider; only the first
        // one is reactivated, and Defuse reveals the rest one at a time.
        for (int i = 0; i < briefcaseBombs.Length; i++) {
            briefcaseBombs[i].Reset();
            if (i == 0) {
                briefcaseBombs[i].gameObject.SetActive(true);
            }
        }

        // Reactivates the wires the opponent used up in an earlier attempt.
        for (int i = 0; i < ElectricWires.Length; i++) {
            ElectricWires[i].gameObject.SetActive(true);
        }
    }
    public override void Entry() {
        base.Entry();

        // Nothing starts until the fade and dialogue entry 0 have finished; the countdown, player
        // movement and escort patrol are all set up in the dialogue callback.
        Fader.instance.Fade(Color.black, 1, true, delegate {
            // Let's start the dialogue
            DialogueComic.instance.DisplayDialogue(context.dialogue, 0, delegate {
                // Enable UI
                for (int i = 0; i < BombUICounter.Length; i++)
                    BombUICounter[i].SetActive(true);

                GMRewrite.canChangeControl = true;
                context.Player.canMove = true;
                // The countdown starts from the mission's configured time, and only from this
                // point does UpdateExtension begin subtracting frame time.
                timer = context.MissionTime;
                countdownStart = true;

                // The escort patrol stops the escort when it reaches its waypoint; it is kept in
                // EscortPatrolReference so later steps can move that waypoint and let the escort
                // walk again.
                AI_PatrolMovement AIMove = MovementBase.CreatePatrol();
                AIMove.actionOnPoint.AddListener(delegate {
                    Escort.canMove = false;
                });
                AIMove.horizontalOffset = 0;
                AIMove.runDistanceThreshold = 100;
                AIMove.deadzone = 5;
                AIMove.direction = true;
                AIMove.looping = false;
                AIMove.SetWaypoint(escortWaypoint);
                EscortPatrolReference = AIMove;
                Escort.SetMovement(AIMove);
                // The escort waits in place until the security alarm or a bark near the player
                // sets canMove and a new waypoint position.
                Escort.canMove = false;

                AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
                AudMgr.PlayBGM(context.MissionSong);
            });
        });
    }
    private bool lockdown = false, following = false, finished = false, returning = false, shockWarning = false;
    /// <summary>
    /// Runs once per frame and checks the triggers in a fixed order: countdown, debris and endgame
    /// hints, security alarm, escort following, lockdown arrows, wires, safe zone, briefcases, bomb
    /// placement and the win check.
    /// </summary>
    public override void UpdateExtension() {
        base.UpdateExtension();

        if (countdownStart) {
            timer -= Time.deltaTime;
            InputController.SetRaceTime(timer);
            // On expiry the flag is cleared first so this block runs once; each queued explosion's
            // parent is shown and 20 particles are emitted, then the list is emptied before the
            // detonation coroutine ends the mission.
            if (timer < 0) {
                countdownStart = false;
                
                Explosions.ForEach(delegate (ParticleSystem ps)
                {
                    ps.transform.parent.gameObject.SetActive(true);
                    ps.Emit(20);
                }); Explosions.Clear();

                // Epic explosion via particles
                Detonation();
            }
        }

        // Debris Detector: Dialogue that talks about debris.
        Bounds dBound = DebrisDetector.bounds;
        // Each hint detector deactivates itself on first overlap so its dialogue plays only once.
        if (dBound.Intersects(context.Player.ccont.bounds)) {
            DebrisDetector.gameObject.SetActive(false);
            DialogueComic.instance.DisplayDialogue(context.dialogue, 10, delegate { });
        }

        // Endgame Detector: Lets the player know that stealth isn't needed at this point.
        Bounds eBound = EndgameDetector.bounds;
        if (eBound.Intersects(context.Player.ccont.bounds)) {
            EndgameDetector.gameObject.SetActive(false);
            DialogueComic.instance.DisplayDialogue(context.dialogue, 33, delegate { });
        }

        // Security Detector: Starts Map Lockdown
        if (SecurityDetector.detected) {
            // The flag and detector are both turned off so the lockdown starts only once.
            SecurityDetector.detected = false;
            SecurityDetector.gameObject.SetActive(false);

            // The escort is sent to its wait point and the doors close over about 0.57 seconds (a
            // speed of 1.75 per second on a 0-to-1 lerp).
            escortWaypoint.position = EscortWaitPoint.position;
            Escort.canMove = true;
            EscortPatrolReference.SetWaypoint(escortWaypoint);

            lockdown = true;
            for (int i = 0; i < doors.Length; i++) {
                doors[i].Close(this, 1.75f);
            }

            // The opponent only starts chasing after dialogue entry 16 ends, when its targeting
            // patrol is aimed at the player.
            context.Opponent.gameObject.SetActive(true);
            DialogueComic.instance.DisplayDialogue(context.dialogue, 16, delegate {
                OpponentTargetingReference.SetWaypoint(context.Player.transform);
                context.Opponent.SetMovement(OpponentTargetingReference);
            });
        }

        // Chloe
        if (!lockdown && !finished) {
            // 12 - Are you sure? Chloe
            if (EscortDetector.detected) {
                // Entering range the first time switches to following and widens the capsule to
                // 50; while returning the dialogue is skipped. After that, each bark moves the
                // escort waypoint to the player's position and lets the escort walk there.
                if (!following) {
                    following = true;
                    EscortSphere.radius = 50;
                    if (!returning)
                        DialogueComic.instance.DisplayDialogue(context.dialogue, 12, delegate { });
                } else {
                    if ((context.Player as PlayerController).barkTick) {
                        escortWaypoint.position = context.Player.transform.position;
                        Escort.canMove = true;
                        EscortPatrolReference.SetWaypoint(escortWaypoint);
                    }
                }
            } else {
                // When the player leaves range while the escort is following, control is taken
                // from the player and a patrol walks them back toward the escort; reaching within
                // the deadzone of 40 restores top-stick control and resets the capsule.
                if (following && !returning) {
                    returning = true;
                    Debug.Log("herp");
                    // Patrol back
                    AI_PatrolMovement AIMove = MovementBase.CreatePatrol();
                    AIMove.actionOnPoint.AddListener(delegate {
                        EscortSphere.radius = 50;
                        returning = false;
                        context.Player.SetMovement(MovementBase.CreateTopStick());
                    });
                    AIMove.runDistanceThreshold = 100;
                    AIMove.deadzone = 40;
                    AIMove.direction = true;
                    AIMove.looping = false;
                    AIMove.SetWaypoint(Escort.transform);
                    
                    if (context.Player.movement != AIMove) {
                        context.Player.SetMovement(AIMove);

                        // 15 - Wait! Let's help in anyway we can!
                        DialogueComic.instance.DisplayDialogue(context.dialogue, 15, delegate {
                            // After dialogue entry 15 the radius drops to 47.5, just under the 50
                            // set on arrival, so the player must come slightly closer than the
                            // release distance to count as back in range.
                            EscortSphere.radius = 47.5f;
                        });
                    }
                }
            }
        }

        // Shows the single arrow that points from the player toward the opponent on the flat
        // plane; for example, with the opponent at the player's position plus (-3, 0, 4), z > 0
        // and x < 0 give NorthWest.
        if (lockdown) {
            Vector3 dist = context.Opponent.transform.position - context.Player.transform.position;
            dist.y = 0;
            dist = dist.normalized;
            bool northSide = (dist.z > 0), westSide = (dist.x < 0);
            NorthWest.SetActive(northSide && westSide);
            NorthEast.SetActive(northSide && !westSide);
            SouthWest.SetActive(!northSide && westSide);
            SouthEast.SetActive(!northSide && !westSide);
        }

        // The post-decrement passes the hit count before this one: with 3 wires, hits are numbered
        // 0, 1 and 2, and Shock defeats the opponent on hit 2.
        for (int i = 0; i < ElectricWires.Length; i++) {
            Bounds wireBound = ElectricWires[i].bounds;
            if (wireBound.Intersects(context.Opponent.ccont.bounds)) {
                ElectricWires[i].gameObject.SetActive(false);
                ShockEnemy(ElectricWires.Length - OpponentHealth--);
            }
            // A player touching a wire gets dialogue entry 27 once per attempt, falls to the side
            // chosen by the sign of the cross product's y, and is pushed 5 units horizontally away
            // from the wire's centre.
            if (ElectricWires[i].bounds.Intersects(context.Player.ccont.bounds)) {
                if (!shockWarning) {
                    shockWarning = true;
                    DialogueComic.instance.DisplayDialogue(context.dialogue, 27, delegate {});
                }
                Vector3 pushDirection = context.Player.transform.position - ElectricWires[i].transform.position;
                (context.Player as PlayerController).FallOver(Vector3.Cross(pushDirection.normalized, context.Player.transform.forward).y > 0.0f ? 1 : 0);
                pushDirection.y = 0;
                context.Player.transform.position += pushDirection.normalized * 5;
            }
        }

        // Safezone Window
        if (SafeZone.bounds.Intersects(Escort.ccont.bounds)) {
            // The escort reaching the safe zone sets finished, which ends all following logic
            // above.
            SafeZone.gameObject.SetActive(false);
            finished = true;
            DialogueComic.instance.DisplayDialogue(context.dialogue, 31, delegate { });
        }

        // Grab Crouch Animation data
        bool crouching = context.Player.anim.GetBool("Laying"), inAir = (context.Player as PlayerController).rolling;
        if (context.Opponent.canMove) {
            OpponentAttackCollider.gameObject.SetActive(!inAir);
        }

        // Briefcases
        InputController.instance.DigButton.interactable = false;
        // Only the first overlapping briefcase is checked; a dig then opens the bomb at
        // currentBomb, and the bounds check stops it running once all briefcases are done.
        for (int i = 0; i < briefcaseBombs.Length; i++) {
            if (briefcaseBombs[i].collider.bounds.Intersects(context.Player.ccont.bounds)) {
                InputController.instance.DigButton.interactable = true;
                if ((context.Player as PlayerController).digTick && currentBomb < briefcaseBombs.Length) {
                    DigBriefcase(currentBomb); break;
                }
                break;
            }
        }

        // Disabling the collider stops this block from picking up the bomb again on later frames.
        if (FinalBomb.collider.bounds.Intersects(context.Player.ccont.bounds)) {
            InputController.instance.DigButton.interactable = true;
            if ((context.Player as PlayerController).digTick) {
                FinalBomb.collider.enabled = false;
                DigFinalBriefcase();
            }
        }

        // Placement only counts while the final bomb's root object is the player, meaning it is
        // still held in the hand socket; it is then moved onto the placement point.
        if (BombPlacementPoint.bounds.Intersects(context.Player.ccont.bounds) && FinalBomb.transform.root.gameObject == context.Player.gameObject) {
            BombPlacementPoint.gameObject.SetActive(false);
            FinalBomb.transform.SetParent(BombPlacementPoint.transform, false);
            // After dialogue entry 39 the countdown is cut to 5 seconds and the blast zone becomes
            // the only explosion left, so expiry fires only that effect.
            DialogueComic.instance.DisplayDialogue(context.dialogue, 39, delegate {
                timer = 5;
                BlastZone.gameObject.SetActive(true);
                Explosions.Clear();
                Explosions.Add(BlastZoneExplosions);
            });
        }

        // Winning needs the final bomb parented to the placement point and the player outside the
        // blast zone; this only sets Win, and the mission still ends through the countdown and
        // Exit.
        if (!BlastZone.bounds.Intersects(context.Player.ccont.bounds) && FinalBomb.transform.parent == BombPlacementPoint.transform) {
            context.Win = true;
        }

        // Force wooden beams in stealth mode
        for (int i = 0; i < woodenBeams.Length; i++) {
            // Beam colliders are switched off while the player is laying down, so they block only
            // a standing player.
            woodenBeams[i].enabled = !crouching;
        }
    }

    // Point and click type gameplay
    public void DigFinalBriefcase() {
        // Shows the final bomb and attaches it to the player's hand socket with a fixed offset and
        // a 270-degree roll, which the placement check then detects through the transform root.
        FinalBomb.renderer.enabled = true;
        FinalBomb.transform.SetParent(context.Player.HandSocket, false);
        FinalBomb.transform.localPosition = -Vector3.up;
        FinalBomb.transform.localEulerAngles = new Vector3(0, 0, 270);
    }
    public void DigBriefcase(int i) {
        // The player is hidden and the camera zooms onto the briefcase at an orthographic size of
        // 0.25 while the defuse UI plays.
        context.Player.SetRenderers(false);
        CameraRewrite.instance.SetTarget(briefcaseBombs[i].transform);
        briefcaseBombs[i].renderer.enabled = true;
        briefcaseBombs[i].collider.enabled = false;
        CameraRewrite.instance.GetCamera.orthographicSize = 0.25f;

        GameplayUI.SetActive(false);
        StartCoroutine(Defuse());
    }

    /// <summary>
    /// The countdown is paused for the whole defuse and restarted once BombUI's disarming finishes.
    /// </summary>
    IEnumerator Defuse() {
        countdownStart = false;
        yield return BombUI.StartDisarming();
        countdownStart = true;

        if (BombUI.GetResult() == BombUI2.Result.DISARMED) {
            // Success adds bonusTime to the remaining time; failure plays the briefcase's
            // particles and sound and knocks the player over to a random side.
            timer += bonusTime;
            CenterScreenText.instance.SetText("BOMB DEFUSED");
        } else {
            briefcaseBombs[currentBomb].particles.Emit(20);
            (context.Player as PlayerController).FallOver(Mathf.RoundToInt(Random.value));
            AudMgr.PlaySFX(AudMgr.instance.Briefcase);
            CenterScreenText.instance.SetText("DEFUSAL FAILED");
        }

        // The finished bomb's counter icon and mesh are hidden, then currentBomb advances; the
        // next briefcase or, after the last one, the final bomb is shown and becomes the sniff
        // target.
        BombUICounter[currentBomb].SetActive(false);
        briefcaseBombs[currentBomb++].renderer.enabled = false;
        if (currentBomb < briefcaseBombs.Length) {
            briefcaseBombs[currentBomb].gameObject.SetActive(true);
            (context.Player as PlayerController).sniffTarget = briefcaseBombs[currentBomb].transform;
        } else {
            FinalBomb.gameObject.SetActive(true);
            (context.Player as PlayerController).sniffTarget = FinalBomb.transform;
        }


        // Restores the view that DigBriefcase changed: player renderers, movement, camera target,
        // zoom of 15 and the gameplay UI.
        context.Player.SetRenderers(true);
        context.Player.canMove = true;
        CameraRewrite.instance.SetTarget(context.Player.transform);
        CameraRewrite.instance.GetCamera.orthographicSize = 15.0f;
        GameplayUI.SetActive(true);
    }

    public void ShockEnemy(int hit) {
        StartCoroutine(Shock(hit));
    }

    /// <summary>
    /// Freezes the opponent and flashes its first material cyan and white, plays dialogue entry 28
    /// plus the hit number, then flashes again; on hit 2 or later it explodes, is hidden, and the
    /// lockdown ends with the arrows hidden and the doors reopened.
    /// </summary>
    IEnumerator Shock(int hit) {
        context.Opponent.canMove = false;
        OpponentAttackCollider.gameObject.SetActive(false);

        for (int i = 0; i < 5; i++) {
            bool cyan = i % 2 == 0;
            context.Opponent.GetComponentInChildren<SkinnedMeshRenderer>().materials[0].color = cyan ? Color.cyan : Color.white;
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.5f);
        DialogueComic.instance.DisplayDialogue(context.dialogue, 28 + hit, delegate {
        });
        for (int i = 0; i < 6; i++) {
            bool cyan = i % 2 == 0;
            context.Opponent.GetComponentInChildren<SkinnedMeshRenderer>().materials[0].color = cyan ? Color.cyan : Color.white;
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.25f);

        if (hit >= 2) {
            OpponentExplosions.Emit(20);
            yield return new WaitForSeconds(2);
            context.Opponent.gameObject.SetActive(false);
            lockdown = false;
            NorthWest.SetActive(false);
            NorthEast.SetActive(false);
            SouthWest.SetActive(false);
            SouthEast.SetActive(false);

            for (int i = 0; i < doors.Length; i++)
                doors[i].Open(this, 1.0f);
        } else {
            // A hit that does not defeat the opponent gives back its attack collider and movement.
            OpponentAttackCollider.gameObject.SetActive(true);
            context.Opponent.canMove = true;
        }
    }

    void Detonation()
    {
        StartCoroutine(Detonate());
    }
    /// <summary>
    /// Plays the bomb sound and ends the mission two seconds later.
    /// </summary>
    IEnumerator Detonate ()
    {
        AudMgr.PlaySFX(AudMgr.instance.Bomb);
        yield return new WaitForSeconds(2);
        Exit();
    }

    public override void Exit()
    {
		Exit (true);
		// Exit(true) runs first; the player is then knocked down and their health set to zero
		// unless the mission is restarting, freeroaming or won.
		if (!context.restarting && !context.freeroaming && !context.Win) {
			(context.Player as PlayerController).FallOver (Random.value > 0.5f ? 1 : 0);
			(context.Player as PlayerController).killable = false;
			context.Player.Health.currentValue = 0;
		}
    }

    public override void Exit(bool fade) {
        // Returns early once exited is set, so repeated calls do not run the exit twice.
        if (exited)
			return;
		print("Exiting");
		base.ExitToState(context.state, fade);
	}

	/// <summary>
	/// Undoes PreEntry and the mission state: restores saved active states, stops every coroutine
	/// on this object (defuse, shock, door lerps and detonation), hides the lockdown arrows and
	/// puts the final bomb back on its origin point.
	/// </summary>
	public override void ExitToState(MissionState state, bool fade) {
        for (int i = 0; i < RestoreAfter.Length; i++) {
            RestoreAfter[i].SetActive(RestoreAfterStatus[i]);
        }
        StopAllCoroutines();

        BombUI.ToggleGraphics(false);
        BombUI.gameObject.SetActive(false);
        GameplayUI.SetActive(true);

        lockdown = false;
        NorthWest.SetActive(false);
        NorthEast.SetActive(false);
        SouthWest.SetActive(false);
        SouthEast.SetActive(false);

        FinalBomb.Reset();
        FinalBomb.transform.SetParent(BombOriginPoint.transform, false);
        // Doors reopen quickly at speed 5, taking about 0.2 seconds.
        for (int i = 0; i < doors.Length; i++)
            doors[i].Open(this, 5.0f);
        for (int i = 0; i < BombUICounter.Length; i++)
            BombUICounter[i].SetActive(false);

        InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
        InputController.SetRaceTime(-1);
        context.state = state;
        // The control, sniff and camera values are restored from the stored fields and those
        // fields are reset to -1, so the next PreEntry saves fresh values; the target state's
        // Entry runs only after this.
        Action action = delegate {
            GMRewrite.canChangeControl = true;
            (context.Player as PlayerController).sniffMoveRate = storedSniffMoveRate;
            storedSniffMoveRate = -1f;
            (context.Player as PlayerController).sniffTarget = null;
            GMRewrite.ChangeControlMethod(storedMovement);
            storedMovement = -1;
            GMRewrite.canChangeControl = false;
            CameraRewrite.instance.distanceUp = storedCameraDistance;
            storedCameraDistance = -1.0f;
            CameraRewrite.instance.GetCamera.orthographicSize = 10f;
            context.state.Entry();

            if (context.Win) {
                DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Day"));
            }
        };
        // With a fade, the restore runs after the fade finishes (black on a win, white otherwise);
        // without one it runs at once.
        if(fade)
			Fader.instance.Fade (context.Win ? Color.black : Color.white, 1, false, action);
		else
			action();
    }

		/// <summary>
		/// Unlocks the character at CHLOE_ID, sets the time of day to Day, and lets every tracked
		/// city population manager spawn again.
		/// </summary>
		public void OnMissionCompleted() {
			GMRewrite.unlockedCharacters[CHLOE_ID] = true;
			DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Day"));
			CityPopulationManager[] cpms = CityPopManTracker.instance.GetAll();
			for(int i = 0; i < cpms.Length; i++) {
				cpms[i].canSpawn = true;
			}
		}

    public override void OnTriggerEnter(Collider col) {
    }

    /// <summary>
    /// Wraps a bomb GameObject and caches its renderer, collider and child particle system on first
    /// access.
    /// </summary>
    [System.Serializable]
    public struct BriefcaseBomb
    {
        public GameObject gameObject;
        private MeshRenderer _r; public MeshRenderer renderer { get { if (_r == null) { _r = gameObject.GetComponent<MeshRenderer>(); } return _r; } set { _r = value; } }
        private Collider _c; public Collider collider { get { if (_c == null) { _c = gameObject.GetComponent<Collider>(); } return _c; } set { _c = value; } }
        private ParticleSystem _p; public ParticleSystem particles { get { if (_p == null) { _p = gameObject.GetComponentInChildren<ParticleSystem>(); } return _p; } set { _p = value; } }
        public Transform transform { get { return gameObject.transform; } }
        /// <summary>
        /// Hides the mesh, re-enables the collider and deactivates the object, leaving the bomb
        /// ready to be revealed and dug again.
        /// </summary>
        public void Reset() {
            renderer.enabled = false;
            collider.enabled = true;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A door that slides between two marker transforms; the coroutine runs on the MonoBehaviour
    /// passed in, so StopAllCoroutines on that behaviour also stops the slide.
    /// </summary>
    [System.Serializable]
    public class M05_Door
    {
        public Transform transform;
        public Transform openedPosition, closedPosition;
        public void Open(MonoBehaviour b, float speed) { b.StartCoroutine(lerp(true, speed)); }
        public void Close(MonoBehaviour b, float speed) { b.StartCoroutine(lerp(false, speed)); }
        System.Collections.IEnumerator lerp(bool open, float speed) {
            // The door is first snapped to the opposite end, so each move always covers the full
            // path from one marker to the other.
            Vector3 origin = (open) ? closedPosition.position : openedPosition.position;
            transform.position = origin;
            float time = 0.0f;
            // time advances by deltaTime times speed, so a move takes about 1/speed seconds; the
            // last position is set exactly to the end marker, because time usually overshoots 1.
            while (time < 1) {
                time += Time.deltaTime * speed;
                transform.position = Vector3.Lerp(origin, (open) ? openedPosition.position : closedPosition.position, time);
                yield return null;
            } transform.position = (open) ? openedPosition.position : closedPosition.position;
        }
    }
}
