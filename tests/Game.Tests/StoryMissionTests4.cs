/*
 * Exercises missions 7 and 8 from their triggers through the mission framework. Mission 7 has the
 * player follow a guide through six columns of detectors and use a lookout zone that costs tries.
 * Mission 8 is a track run with timed obstacles, a dog that barking stops, and an opponent whose
 * speed depends on its distance behind. Depot and Track build and start each mission through
 * MissionScene.Build with scene objects made by small helpers, and Hud adds the HUD parts the
 * missions write to. Dialogue holds Time.timeScale at 0, so each scenario closes it with
 * CloseDialogue or RunFree before play, then advances the engine and asserts on state, counts,
 * text and object activity.
 */
using System;
using System.Linq;
using static System.Linq.Enumerable;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Missions 7 (J53) and 8 (J54), each built in the MissionScene free-roam scene and run
/// from its trigger through the mission framework.</summary>
public class StoryMissionTests4 : World
{
    /// <summary>
    /// One line per cue, all on the left and each starting a new cue.
    /// </summary>
    static ComicLine[] Lines(int n) => Range(0, n).Select(i => new ComicLine { line = "line " + i, speakerOnLeft = true, newStart = true }).ToArray();

    /// <summary>
    /// Four is a 4-unit cube for detectors. Gate is a box 40 wide, 6 high and 2 deep that spans the
    /// track as a crossing trigger.
    /// </summary>
    static readonly Vector3 Four = Vector3.one * 4, Gate = new Vector3(40, 6, 2);

    static T Box<T>(string name, Vector3 at, Vector3 size, Transform parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        // Unity defers a component's Awake and OnEnable on an inactive object until it is
        // activated. Building the object inactive means T starts with its trigger already set up,
        // or never starts if `active` is false.
        go.SetActive(false);
        // The parent is set first and the world position after it, so `at` is a world position
        // whatever the parent is.
        if (parent) go.transform.SetParent(parent, false);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        // Reuses a T the object already has, so Box<BoxCollider> returns the trigger itself rather
        // than adding a second collider.
        T c = go.GetComponent<T>() is T own ? own : go.AddComponent<T>();
        go.SetActive(active);
        return c;
    }

    static Transform At(Vector3 p) { var t = new GameObject("Point").transform; t.position = p; return t; }

    /// <summary>
    /// Creates the waypoints as children of one parent, in the order they are given.
    /// </summary>
    static Transform Route(string name, params Vector3[] points)
    {
        var parent = new GameObject(name).transform;
        foreach (Vector3 p in points) { var w = new GameObject("Waypoint").transform; w.SetParent(parent, false); w.position = p; }
        return parent;
    }

    /// <summary>The HUD parts the missions write to beyond those MissionScene gives.</summary>
    static void Hud()
    {
        // The missions show "TRIES: n" in the race timer, hide and show the pause button, and read
        // InputController.dialogue for the message shown when no lookouts are left.
        InputController.instance.RaceTimer = new GameObject("RaceTimer").AddComponent<Text>();
        InputController.instance.PauseButton = new GameObject("Pause").AddComponent<Button>();
        InputController.instance.dialogue = new[] { new ComicLine { line = "No more lookouts", speakerOnLeft = true, newStart = true } };
        // The tag lets the buses' TagDetectors, which compare against "Player", recognise the dog.
        GMRewrite.currentCharacter.gameObject.tag = "Player";
    }

    /// <summary>A player presses Next on the dialogue shown.</summary>
    static void CloseDialogue()
    {
        // Open dialogue holds time at 0 and Next brings it back to 1, so each call has to close
        // exactly one open dialogue step.
        Assert.Equal(0f, Time.timeScale);
        DialogueComic.instance.Next();
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>
    /// Finds the banner by searching the scene rather than through a singleton.
    /// </summary>
    static string Shown() => UnityEngine.Object.FindObjectOfType<CenterScreenText>().GetComponent<Text>().text;

    static void WalkInto(Component place)
    {
        // Teleports the dog onto the place's position, and the two frames give triggers there a
        // chance to register it.
        GMRewrite.currentCharacter.transform.position = place.transform.position;
        Engine.Frame();
        Engine.Frame();
    }

    // ---------- J53 mission 7: depot tailing ----------

    /// <summary>Mission 7: nine depot people (0 the guide) over six columns of nine standpoints (bus 0-2,
    /// place 0-2), five detectors per column, four warning detectors, a lookout zone under the
    /// mission, the escape and sniper buses.</summary>
    static (MissionContext ctx, Mission07Extension m7) Depot()
    {
        // Builds mission 7 with twelve dialogue lines and the depot song.
        MissionContext ctx = MissionScene.Build<Mission07Extension>(c => { c.dialogue = Lines(12); c.MissionSong = Resources.Load<AudioClip>("Depot"); }, m =>
        {
            m.people = Range(0, 9).Select(i => new Mission07Extension.DepotPerson { body = new GameObject("P" + i) }).ToArray();
            // Each person starts as an idle NPC, which mission 7 can later switch to patrolling.
            foreach (var p in m.people) { p.body.AddComponent<Animator>(); p.body.AddComponent<NPCController>().SetMovement(MovementBase.CreateIdle()); }
            m.depotGrid = Range(0, 6).Select(col => new Mission07Extension.DepotColumn
            {
                position = Range(0, 9).Select(k => new Mission07Extension.DepotStandpoint
                { bus = k / 3, place = k % 3, realPosition = At(new Vector3(300 + k * 3, 0, 300 + col * 3)) }).ToArray()
            }).ToArray();
            m.viewpointColumns = Range(0, 6).Select(c => { var v = new GameObject("V" + c); v.SetActive(false); return v; }).ToArray();
            m.detectorGrid = Range(0, 6).Select(c => new Mission07Extension.DetectorColumn
            { detectors = Range(0, 5).Select(i => Box<PlayerDetector>("D" + c + i, new Vector3(-100 + i * 10, 1, 100 + c * 20), Four, null, false)).ToArray() }).ToArray();
            m.warningDetectors = new Mission07Extension.DetectorColumn
            { detectors = Range(0, 4).Select(i => Box<PlayerDetector>("W" + i, new Vector3(-100 + i * 10, 1, 70), Four, null, false)).ToArray() };
            m.checkpoints = Range(0, 9).Select(i => new GameObject("C" + i).AddComponent<PlayerDetector>()).ToArray();
            m.endgameContainer = Route("Endgame", new Vector3(0, 1, 350), new Vector3(20, 1, 350));
            m.escapeContainer = Route("Escape", new Vector3(0, 1, 400));
            m.snipingContainer = Route("Sniping", new Vector3(60, 1, 400));
            m.sniperStartPosition = At(new Vector3(60, 1, 300));
            // Both buses are 6-unit triggers that fire on the "Player" tag; the sniper bus also
            // gets an animator and NPC controller.
            m.escapeBus = Box<TagDetector>("EscapeBus", new Vector3(0, 1, 300), Four * 1.5f).gameObject;
            m.sniperBus = Box<TagDetector>("SniperBus", new Vector3(80, 1, 250), Four * 1.5f).gameObject;
            m.escapeBus.GetComponent<TagDetector>().compareTo = m.sniperBus.GetComponent<TagDetector>().compareTo = "Player";
            m.sniperBus.AddComponent<Animator>();
            m.sniperBus.AddComponent<NPCController>();
        });
        Hud();
        var m7 = (Mission07Extension)ctx.missionExtension;
        Assert.True(MissionScene.Start(ctx));
        return (ctx, m7);
    }

    /// <summary>The detector a player picks at stage s: passing (guide's bus + 2, at the last stage
    /// bus + 1) or, when wrong, one the stage's rule rejects.</summary>
    static PlayerDetector Pick(Mission07Extension m7, int stage, string pick)
    {
        // The guide is people[0], and its bus (0 to 2) sets which detector counts. The right pick
        // is bus + 2, or bus + 1 at stage 5. For example, with bus 1 the right pick is detector 3
        // at stages 0 to 4 and detector 2 at stage 5. The wrong pick is bus + 1, or at stage 5
        // whichever of 1 and 2 is not right. "outer" always takes detector 4.
        int bus = m7.people[0].bus;
        int i = pick == "right" ? (stage == 5 ? bus + 1 : bus + 2)
              : pick == "outer" ? 4
              : stage == 5 ? (bus + 1 == 1 ? 2 : 1) : bus + 1;
        return m7.detectorGrid[stage].detectors[i];
    }

    static void PassStages(Mission07Extension m7, int stages)
    {
        for (int s = 0; s < stages; s++)
        {
            Assert.True(m7.viewpointColumns[s].activeSelf);
            WalkInto(Pick(m7, s, "right"));
            // The right pick at stage 4 raises a dialogue that has to be closed before the stage's
            // checks.
            if (s == 4) CloseDialogue();
            Assert.False(m7.viewpointColumns[s].activeSelf);
            // A passed stage switches off its own column and viewpoint, switches on the next
            // column, and moves every person to column s + 1.
            Assert.True(m7.detectorGrid[s + 1].detectors.All(d => d.gameObject.activeSelf));
            Assert.True(m7.detectorGrid[s].detectors.All(d => !d.gameObject.activeSelf));
            Assert.All(m7.people, p => Assert.Equal(s + 1, p.column));
        }
    }

    [Fact]
    public void J53_FollowingTheGuideThroughSixStagesAndOntoTheEscapeBusWins()
    {
        var (ctx, m7) = Depot();
        // The dog stays frozen until the opening dialogue is closed.
        Assert.False(ctx.Player.canMove);
        CloseDialogue();
        Assert.True(ctx.Player.canMove);
        Engine.Frame();
        Assert.Equal("TRIES: 6", InputController.instance.RaceTimer.text);
        // Nine distinct (bus, place) pairs means each person is put on a different standpoint.
        Assert.Equal(9, m7.people.Select(p => (p.bus, p.place)).Distinct().Count());

        PassStages(m7, 5);
        // The last right pick sets Win, starts the guide patrolling and still leaves the mission
        // in progress until the escape bus is reached.
        WalkInto(Pick(m7, 5, "right"));
        Assert.True(ctx.Win);
        Assert.IsType<AI_PatrolMovement>(m7.people[0].body.GetComponent<NPCController>().movement);
        Assert.IsType<InProgressState>(ctx.state);

        WalkInto(m7.escapeBus.GetComponent<BoxCollider>());
        // Boarding switches off the bus trigger and freezes the dog for the ending dialogue.
        Assert.False(m7.escapeBus.GetComponent<BoxCollider>().enabled);
        Assert.False(ctx.Player.canMove);
        CloseDialogue();   // the ending dialogue, line 9
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 6f));
        Assert.Equal((1, 0, "WIN"), (ctx.CompletionCount, ctx.FailureCount, Shown()));
        Assert.All(m7.people, p => Assert.IsNotType<AI_PatrolMovement>(p.body.GetComponent<NPCController>().movement));
        Assert.False(m7.viewpointColumns[5].activeSelf);

        // Played again, it starts over at stage 0.
        Engine.Run(1.5f);
        Assert.True(MissionScene.Start(ctx));
        CloseDialogue();
        Assert.True(m7.viewpointColumns[0].activeSelf && m7.detectorGrid[0].detectors[0].gameObject.activeSelf && m7.escapeBus.GetComponent<BoxCollider>().enabled);
    }

    [Theory]
    [InlineData(0, "wrong")]
    [InlineData(3, "wrong")]
    [InlineData(5, "outer")]
    [InlineData(5, "wrong")]
    public void J53_AWrongDetectorLosesAtOnce(int stage, string pick)
    {
        var (ctx, m7) = Depot();
        CloseDialogue();
        PassStages(m7, stage);
        WalkInto(Pick(m7, stage, pick));
        Assert.False(ctx.Win);
        Assert.False(ctx.Player.canMove);
        // A wrong pick at any stage clears Win, freezes the dog and ends the mission as a loss
        // with every viewpoint and warning detector switched off.
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 5f));
        Assert.Equal((0, 1, "LOSE"), (ctx.CompletionCount, ctx.FailureCount, Shown()));
        Assert.True(m7.viewpointColumns.All(v => !v.activeSelf));
        Assert.True(m7.warningDetectors.detectors.All(d => !d.gameObject.activeSelf));
    }

    [Fact]
    public void J53_EachLookoutCostsATryAndNoneIsLeftAfterSix()
    {
        var (ctx, m7) = Depot();
        // The lookout zone is parented to the mission's transform, and its child "View" is what
        // the camera is expected to target while looking out.
        SniffZone zone = Box<SniffZone>("Lookout", new Vector3(-50, 1, 40), Four, ctx.transform);
        zone.mission07Extension = m7;
        Transform view = new GameObject("View").transform;
        view.SetParent(zone.transform, false);
        CloseDialogue();
        var dog = (PlayerController)ctx.Player;
        WalkInto(zone);
        Assert.Same(zone.transform, dog.sniffZone);

        // Each round, one sniff enters the lookout (control method 4, camera on View, pause
        // hidden) and a second sniff leaves it (control method 0, camera on the dog, pause shown),
        // costing a try. Six rounds count 5 down to 0.
        for (int left = 5; left >= 0; left--)
        {
            InputController.instance.Sniff();
            Assert.Equal((4, view), (GMRewrite._controlMethod, CameraRewrite.instance.target));
            Assert.False(InputController.instance.PauseButton.gameObject.activeSelf);
            InputController.instance.Sniff();
            Engine.Run(0.1f);
            Assert.Equal((0, dog.transform), (GMRewrite._controlMethod, CameraRewrite.instance.target));
            Assert.True(InputController.instance.PauseButton.gameObject.activeSelf);
            Assert.Equal("TRIES: " + left, InputController.instance.RaceTimer.text);
        }
        // With no tries left a sniff keeps control method 0 and shows Hud's "No more lookouts"
        // line instead.
        InputController.instance.Sniff();
        Assert.Equal(0, GMRewrite._controlMethod);
        Assert.Equal("No more lookouts", DialogueComic.instance.textLeft.GetComponent<Text>().text);
    }

    // ---------- J54 mission 8: track run ----------

    static BezierSpline Spline(string name, params Vector3[] p)
    {
        var s = new GameObject(name).AddComponent<BezierSpline>();
        // The four given points are written straight into control points 0 to 3 through the
        // spline's indexer.
        for (int i = 0; i < 4; i++) s[i] = p[i];
        return s;
    }

    static T Obstacle<T>(string name, Vector3 from, Vector3 to, Action<T> setup) where T : M8Obstacle
    {
        var go = new GameObject(name);
        // Kept inactive until its references and the optional setup are filled in, so the obstacle
        // starts fully configured.
        go.SetActive(false);
        T o = go.AddComponent<T>();
        Transform start = At(from), end = At(to);
        var body = new GameObject(name + "Body");
        body.transform.position = from;
        body.AddComponent<Animator>();
        // Carts and sedans move their body between the start and end points over 2 s, driven
        // through the body's animator.
        if (o is M8_HotdogObstacle h) { h.obstacle = body; h.vendor = body.GetComponent<Animator>(); h.startPoint = start; h.endPoint = end; h.duration = 2f; }
        if (o is M8_SedanObstacle c) { c.obstacle = body; c.vehicle = body.GetComponent<Animator>(); c.startPoint = start; c.endPoint = end; c.duration = 2f; }
        setup?.Invoke(o);
        go.SetActive(true);
        return o;
    }

    /// <summary>
    /// A gate-shaped trigger across the track at depth z, pointing at the obstacle it sets off.
    /// </summary>
    static M8_ObstacleTrigger Trigger(M8Obstacle o, float z) => Box<M8_ObstacleTrigger>(o.name + "Trigger", new Vector3(0, 1, z), Gate).With(t => t.obstacle = o);

    /// <summary>Mission 8: a track north from z -20 (t 1) to 200 (t 0), finish at z 120; a sedan (first
    /// car), a hotdog cart (trigger z 20), an enemy dog at z 95 (trigger z 55, bark zone z 65-95).</summary>
    static (MissionContext ctx, Mission_08_Extension m8) Track(Easing.Equations cartEasing = Easing.Equations.Linear)
    {
        MissionContext ctx = MissionScene.Build<Mission_08_Extension>(c =>
        {
            c.dialogue = Lines(1);
            // The dog starts at z 0 and the opponent's start is z -20. The opponent object is
            // first placed off to the side at (30,1,-40).
            c.PlayerStart.position = new Vector3(0, 1, 0); c.PlayerStart.rotation = Quaternion.identity;
            c.OpponentStart.position = new Vector3(0, 1, -20); c.OpponentStart.rotation = Quaternion.identity;
            c.Opponent.transform.position = new Vector3(30, 1, -40);
        }, m =>
        {
            m.WinExit = At(new Vector3(5, 1, 130));
            m.LoseExit = At(new Vector3(-5, 1, -30));
            m.track = Spline("Track", new Vector3(0, 0, 200), new Vector3(0, 0, 130), new Vector3(0, 0, 60), new Vector3(0, 0, -20));
            m.CutscenePath = Spline("CutscenePath", new Vector3(10, 1, 110), new Vector3(10, 1, 115), new Vector3(10, 1, 120), new Vector3(10, 1, 125));
            // The finish line at z 120 starts inactive.
            m.FinishLine = Box<BoxCollider>("FinishLine", new Vector3(0, 1, 120), Gate, null, false);
            // The sedan's trigger sits at z -100, behind the start, and the sedan eases out over x
            // -40 to -20.
            m.firstCar = Trigger(Obstacle<M8_SedanObstacle>("Sedan", new Vector3(-40, 1, 10), new Vector3(-20, 1, 10), s => s.easingMode = Easing.Equations.QuadEaseOut), -100);
            var cone = new GameObject("BlastCone");
            cone.SetActive(false);
            var mesh = new GameObject("ConeMesh").AddComponent<MeshRenderer>();
            mesh.transform.SetParent(cone.transform, false);
            // The cone's child renderer gets a material from the "Blast" shader, whose _Alpha the
            // winning scenario checks after a bark.
            mesh.sharedMaterial = new Material(Shader.Find("Blast"));
            m.BlastCone = cone.AddComponent<Blast>();
            cone.SetActive(true);
            var enemy = Npc("EnemyDog", new Vector3(0, 1, 95));
            M8_BarkObstacle dog = Obstacle<M8_BarkObstacle>("BarkDog", Vector3.zero, Vector3.zero, b =>
            {
                b.enemy = enemy;
                b.initialPoint = At(enemy.transform.position); b.initialPoint.rotation = enemy.transform.rotation;
                // The catch trigger rides on the enemy dog as its child, so it follows the dog
                // wherever it moves.
                b.HitCollider = Box<M8_EndMission>("Catch", enemy.transform.position, Four, enemy.transform);
                // The bark zone is 30 deep and centred at z 80, so it spans z 65 to 95 and reaches
                // the enemy at z 95.
                b.BarkCollider = Box<M8_BarkTrigger>("BarkZone", new Vector3(0, 1, 80), new Vector3(40, 6, 30)).With(z => z.obstacle = b).GetComponent<BoxCollider>();
            });
            // Get relies on these slots: 0 is the cart with its trigger at z 20, 1 is empty, and 2
            // is the barking dog with its trigger at z 55.
            m.obstacles = new[] { Trigger(Obstacle<M8_HotdogObstacle>("Cart", new Vector3(40, 1, 30), new Vector3(20, 1, 30), h => h.easingMode = cartEasing), 20), null, Trigger(dog, 55) };
            m.AdditionalDisables = new[] { new GameObject("Traffic") };
        });
        Hud();
        new GameObject("OpponentIcon").AddComponent<MeshRenderer>().gameObject.AddComponent<MinimapOpponentIcon>();
        var m8 = (Mission_08_Extension)ctx.missionExtension;
        Assert.True(MissionScene.Start(ctx));
        return (ctx, m8);
    }

    static NPCController Npc(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        // The NPC faces -z, back toward the oncoming dog.
        go.transform.forward = Vector3.back;
        go.AddComponent<Animator>();
        return go.AddComponent<NPCController>();
    }

    static T Get<T>(Mission_08_Extension m8, int i) where T : M8Obstacle => (T)m8.obstacles[i].obstacle;

    [Fact]
    public void J54_SteeringDownTheTrackBarkingOffTheDogAndReachingTheFinishWins()
    {
        var (ctx, m8) = Track();
        var sedan = (M8_SedanObstacle)m8.firstCar.obstacle;
        // The sedan's animator already reports speed 2 while the opening dialogue is still up.
        Assert.Equal(2f, sedan.vehicle.GetFloat("Speed"));   // the first car drives off before the dialogue
        // The traffic object is switched off for the mission's duration and is active again once
        // it ends.
        Assert.False(m8.AdditionalDisables[0].activeSelf);
        RunFree();
        Assert.IsType<M8TrackMovement>(ctx.Player.movement);
        Assert.Equal(sedan.endPoint.position, sedan.obstacle.transform.position);

        var enemy = Get<M8_BarkObstacle>(m8, 2).enemy;
        // Past z 67 the dog is inside the bark zone and the enemy is patrolling.
        Assert.True(Engine.RunUntil(() => ctx.Player.transform.position.z > 67f, 10f));
        Assert.True(enemy.movement is AI_PatrolMovement && enemy.canMove);
        InputController.instance.Bark();
        // A bark in the zone stops the enemy within a second, drops its catch trigger and makes
        // the blast cone visible.
        Assert.True(Engine.RunUntil(() => !enemy.canMove, 1f));
        Assert.False(Get<M8_BarkObstacle>(m8, 2).HitCollider.gameObject.activeSelf);
        Assert.True(m8.BlastCone.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetFloat("_Alpha") > 0f);

        // Tilting steers the dog off the middle of the track, past the dog on it.
        Input.SetAcceleration(new Vector3(-0.1f, 0, 0));
        Assert.True(Engine.RunUntil(() => Mathf.Abs(ctx.Player.transform.position.x) > 3f, 2f));
        Assert.True(Engine.RunUntil(() => ctx.Win, 10f));
        Input.SetAcceleration(Vector3.zero);
        // The cutscene: the opponent runs its path to the end and throws.
        Assert.True(Engine.RunUntil(() => ctx.Opponent.anim.GetBool("ThrowUnderhand"), 8f));
        // The cutscene ends with the opponent on the last point of its path as the throw starts.
        Assert.Equal(m8.CutscenePath.GetPoint(1f), ctx.Opponent.transform.position);
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 6f));
        Assert.Equal((1, 0, "WIN"), (ctx.CompletionCount, ctx.FailureCount, Shown()));
        Assert.Equal(m8.WinExit.position, ctx.Player.transform.position);
        Assert.True(m8.AdditionalDisables[0].activeSelf);
        // After the mission the blast cone is parented to the mission's transform.
        Assert.Same(ctx.transform, m8.BlastCone.transform.parent);
        Assert.Equal(0, GMRewrite._controlMethod);
        Assert.NotEqual(0, (int)CameraRewrite.instance.collidesWith);
    }

    [Fact]
    public void J54_ABarkBeforeTheBarkZoneLeavesTheDogInItStanding()
    {
        var (ctx, m8) = Track();
        RunFree();
        InputController.instance.Bark();
        Engine.Run(1f);
        // After one more second the dog is still short of z 60, so it never entered the bark zone,
        // and the enemy keeps moving.
        Assert.True(ctx.Player.transform.position.z < 60f);
        Assert.True(Get<M8_BarkObstacle>(m8, 2).enemy.canMove);
    }

    [Fact]
    public void J54_AMissionWithoutAnExtensionIsNotMission8()
    {
        // A bare context with no extension is made the current mission.
        MissionContext ctx = MissionScene.Build();
        (ctx.missionExtension, GMRewrite.currentMission) = (null, ctx);
        Assert.False(StaticM8Reference.isMission8);
    }

    static void RunFree()
    {
        // Waits up to 6 s for the opening dialogue to pause time, then closes it.
        Assert.True(Engine.RunUntil(() => Time.timeScale == 0f, 6f));
        CloseDialogue();
    }

    [Fact]
    public void J54_NotBarkingAtTheDogGetsTheDogCaughtAndLoses()
    {
        var (ctx, m8) = Track();
        RunFree();
        M8_BarkObstacle dog = Get<M8_BarkObstacle>(m8, 2);
        float health = ctx.Player.Health.currentValue;
        // Running into the enemy sets the dog's hit flag and costs one health.
        Assert.True(Engine.RunUntil(() => ((PlayerController)ctx.Player).hit, 8f));
        Assert.Equal(health - 1, ctx.Player.Health.currentValue);
        Assert.Null(dog.enemy.movement);
        Assert.False(dog.enemy.canMove);
        // The catch ends the run before the finish at z 120 and sends the dog to LoseExit.
        Assert.True(ctx.Player.transform.position.z < 120f);
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 6f));
        Assert.Equal((0, 1, "LOSE"), (ctx.CompletionCount, ctx.FailureCount, Shown()));
        Assert.Equal(m8.LoseExit.position, ctx.Player.transform.position);
        Assert.True(m8.AdditionalDisables[0].activeSelf);
        Assert.Equal(0, GMRewrite._controlMethod);
    }

    [Theory]
    [InlineData(Easing.Equations.Linear, 0.25f, 0.75f)]
    [InlineData(Easing.Equations.QuadEaseIn, 0.0625f, 0.5625f)]
    [InlineData(Easing.Equations.QuadEaseInOut, 0.125f, 0.875f)]
    [InlineData(Easing.Equations.CubicEaseOut, 0.578125f, 0.984375f)]
    [InlineData(Easing.Equations.SineEaseIn, 0.0761205f, 0.6173166f)]
    public void J54_TheCartMovesByItsEasingOncePerReset(Easing.Equations easing, float atQuarter, float atThreeQuarters)
    {
        var (ctx, m8) = Track(easing);
        var cart = Get<M8_HotdogObstacle>(m8, 0);
        // The cart's share of its 20-unit move from x 40 to x 20, where 0 is at the start and 1 at
        // the end.
        float Done() => (cart.startPoint.position.x - cart.obstacle.transform.position.x) / 20f;
        RunFree();
        Assert.True(Engine.RunUntil(() => cart.vendor.GetBool("PurseStolen"), 5f));
        Engine.Run(0.5f);
        // Over the 2 s duration, 0.5 s is t 0.25 and 1.5 s is t 0.75. For example, QuadEaseIn
        // gives t² (0.0625, 0.5625) and CubicEaseOut gives 1 − (1 − t)³ (0.578125, 0.984375). The
        // ±0.04 band allows for frame timing.
        Assert.InRange(Done(), atQuarter - 0.04f, atQuarter + 0.04f);
        Engine.Run(1f);
        Assert.InRange(Done(), atThreeQuarters - 0.04f, atThreeQuarters + 0.04f);
        // A total of 2.1 s is past the duration, so the cart sits exactly at its end point.
        Engine.Run(0.6f);
        Assert.Equal(cart.endPoint.position, cart.obstacle.transform.position);

        // A second pass through its trigger does not move it again.
        WalkInto(m8.obstacles[0]);
        Engine.Run(0.5f);
        Assert.Equal(cart.endPoint.position, cart.obstacle.transform.position);
        Assert.IsType<InProgressState>(ctx.state);

        // A restart resets every obstacle; the cart moves again when its trigger is reached.
        ctx.RestartMission();
        Assert.True(Engine.RunUntil(() => ctx.state is InProgressState, 3f));
        Assert.Equal((cart.startPoint.position, false), (cart.obstacle.transform.position, cart.vendor.GetBool("PurseStolen")));
        Assert.Equal(Get<M8_BarkObstacle>(m8, 2).initialPoint.position, Get<M8_BarkObstacle>(m8, 2).enemy.transform.position);
        RunFree();
        Assert.True(Engine.RunUntil(() => cart.vendor.GetBool("PurseStolen"), 5f));
        Engine.Run(0.5f);
        Assert.InRange(Done(), atQuarter - 0.04f, atQuarter + 0.04f);
    }

    [Theory]
    [InlineData(3f, 0f, 0f)]
    [InlineData(17.5f, 1f, 2.5f)]
    [InlineData(25f, 1f, 4f)]    // the bonus grows with the gap
    [InlineData(100f, 0.5f, 5f)]
    [InlineData(300f, 1f, 2f)]   // put back 15 behind the dog
    public void J54_TheOpponentsSpeedFollowsItsDistanceBehindTheDog(float distance, float ofInitial, float bonus)
    {
        var (ctx, m8) = Track();
        RunFree();
        // The dog's top speed is the reference that the opponent's speed is measured against.
        float initial = ctx.Player.Speed.maxValue;
        ctx.Opponent.transform.position = ctx.Player.transform.position - Vector3.forward * distance;
        // One 60 fps frame, enough for the opponent's speed to be recomputed for the new gap.
        Engine.Run(2f / 60f);
        // For example, a gap of 17.5 expects initial × 1 + 2.5, and a gap of 3 expects 0.
        float expected = initial * ofInitial + bonus;
        Assert.InRange(ctx.Opponent.Speed.baseValue, expected - 0.2f, expected + 0.2f);
    }
}

static class StoryMissionTests4Setup
{
    /// <summary>
    /// Runs the setup on the object and returns the same object, so configuration can be chained
    /// inside an expression, as in Trigger and the bark zone.
    /// </summary>
    public static T With<T>(this T c, Action<T> setup) { setup(c); return c; }
}
