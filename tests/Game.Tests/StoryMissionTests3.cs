/*
 * Drives story missions 5 and 6 end to end through the mission framework. Mission 6 is a bus ride
 * whose rhythm game is played in stages, and strikes are counted on the HUD. Mission 5 has the
 * player dig up briefcases, disarm their readouts, escort Chloe, then carry and place a final
 * bomb. Each scenario builds a MissionContext with MissionScene.Build, using one callback for the
 * context and one for the extension, and then starts or enters it. The engine is then advanced
 * with Engine.RunUntil while asserting on state, centre text, counts and parenting. The helpers
 * share the static singletons (DialogueComic, InputController, CameraRewrite, GMRewrite), so open
 * dialogue has to be read through with ReadOn before play continues.
 */
using System;
using System.Linq;
using GuitarHero;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Story missions 5 and 6, each run through the mission framework from its trigger.</summary>
public class StoryMissionTests3 : World
{
    /// <summary>n dialogue cues of one line each: a cue ends at the next one.</summary>
    static ComicLine[] Lines(int n) => Enumerable.Range(0, n)
        .Select(i => new ComicLine { line = "cue " + i, speaker = ComicLine.character.CHLOE, speakerOnLeft = true, newStart = true }).ToArray();

    /// <summary>The player reads on until the dialogue box closes.</summary>
    static void ReadOn()
    {
        while (DialogueComic.instance.buttonContainer.activeSelf) DialogueComic.instance.Next();
    }

    /// <summary>
    /// Creates a bare object at a world position, used as a target or anchor transform by the
    /// extensions.
    /// </summary>
    static Transform Point(string name, Vector3 at)
    {
        var t = new GameObject(name).transform;
        t.position = at;
        return t;
    }

    /// <summary>A straight spline of the given length along x from the given point.</summary>
    static BezierSpline Spline(string name, Vector3 at, float length)
    {
        var s = new GameObject(name).AddComponent<BezierSpline>();
        s.Reset();   // as the engine does when the component is added: (1,0,0) to (4,0,0)
        // After Reset the control points lie at local x 1 to 4, which is three units. Scaling x by
        // length/3 stretches them to the requested length, and moving the origin back by length/3
        // puts the first point at `at`. For example, length 350 at x 0 gives position -116.67, so
        // the start is -116.67 + 116.67 = 0 and the end is -116.67 + 4 × 116.67 = 350.
        s.transform.position = at - new Vector3(length / 3, 0, 0);
        s.transform.localScale = new Vector3(length / 3, 1, 1);
        return s;
    }

    /// <summary>
    /// The text of the centre-screen banner, compared against "WIN", "LOSE", "BOMB DEFUSED" and
    /// similar.
    /// </summary>
    static string CenterText => CenterScreenText.instance.GetComponent<Text>().text;

    // ---------------------------------------------------------------- mission 6: the bus

    static readonly float[] BusNotes = { 0.4f, 0.8f, 1.2f, 1.6f };

    /// <summary>
    /// Builds mission 6 on a 2 s track with the four BusNotes. The first callback sets the
    /// context's single dialogue line and song, and the second fills the extension's scene
    /// references.
    /// </summary>
    static MissionContext Bus(out New_Main6Extension bus, out GH_TrackSO track)
    {
        // The local copy is needed because C# does not let a lambda capture an out parameter, and
        // the extension callback below uses the track.
        GH_TrackSO t = track = RhythmScene.Track(2f, BusNotes);
        MissionContext ctx = MissionScene.Build<New_Main6Extension>(c =>
        {
            c.dialogue = Lines(1);
            c.MissionSong = Resources.Load<AudioClip>("BusSong");
        }, e =>
        {
            // The scene's inspector values (the class has no parameterless constructor to set them).
            (e.interiorBusSpeed, e.exteriorBusSpeed) = (35f, 35f);
            (e.cameraShakeMinMaxTime, e.cameraShakeMinMaxMag) = (new Vector2(2, 5), new Vector2(0.1875f, 0.3125f));
            // The rhythm game starts inactive; Stage waits for it to become active in the
            // hierarchy, so the mission is what switches it on.
            e.game = RhythmScene.Build(t);
            e.game.gameObject.SetActive(false);
            e.WorldFencesContainer = new GameObject("Fences");
            e.WorldTreesContainer = new GameObject("Trees");
            e.interiorBusContainer = new GameObject("BusInside");
            e.interiorBus = new GameObject("BusInterior");
            e.interiorBus.transform.SetParent(e.interiorBusContainer.transform);
            // The interior path runs 350 units along x at height 200, well away from the outside
            // scenery.
            e.interiorPath = Spline("InteriorPath", new Vector3(0, 200, 0), 350);
            e.exteriorBus = new GameObject("BusOutside");
            // It starts kinematic; the crash scenario waits for this flag to turn false.
            e.exteriorBus.AddComponent<Rigidbody>().isKinematic = true;
            // Each camera position pairs a camera point 5 up and 20 back with a 35-unit road
            // spline starting at the same x.
            M6_ExtBusCamPos CamPos(string n, float x)
            {
                var p = new GameObject(n).AddComponent<M6_ExtBusCamPos>();
                p.cameraPoint = Point(n + "Cam", new Vector3(x, 5, -20));
                p.busSpline = Spline(n + "Road", new Vector3(x, 0, 0), 35);
                return p;
            }
            e.possiblePoints = new[] { CamPos("Corner", 100), CamPos("Bridge", 200) };
            e.crashPoint = CamPos("Crash", 300);
            // Three walking splines at z 0, 5 and 10, each paired with a camera spline 3 higher
            // and 4 nearer in z.
            e.playerSplines = Enumerable.Range(0, 3).Select(i => Spline("Walk" + i, new Vector3(0, 200, i * 5), 10)).ToArray();
            e.cameraSplines = Enumerable.Range(0, 3).Select(i => Spline("WalkCam" + i, new Vector3(0, 203, i * 5 - 4), 10)).ToArray();
            e.AttackPosition = Point("Attack", new Vector3(20, 200, 0));
            e.FrankAttackPosition = Point("FrankAttack", new Vector3(21, 200, 0));
        });
        // The built extension is handed back through the out parameter so the scenarios can reach
        // its game and buses.
        bus = (New_Main6Extension)ctx.missionExtension;
        // Clears the global pause flag so the mission can run once it is started.
        GMRewrite.paused = false;
        return ctx;
    }

    /// <summary>Plays one run of the song, tapping the first `hits` notes as they reach the bar.</summary>
    static void Stage(GH_Manager game, GH_TrackSO track, int hits)
    {
        // Allows up to 30 s for the dialogue, the ride and the exterior shots to give way to a
        // playing run with notes spawned.
        Assert.True(Engine.RunUntil(() => game.gameObject.activeInHierarchy && game.playing && game.noteObjects.Count > 0, 30f));
        // Keeps the list reference so that the end of the run can be detected as the list being
        // replaced or emptied, or the game being switched off.
        var notes = game.noteObjects;
        // Taps lane 0 at the times of the first `hits` notes; with hits 0 nothing is tapped and
        // every note is missed.
        foreach (float t in BusNotes.Take(hits)) RhythmScene.TapAt(0, t, track);
        Assert.True(Engine.RunUntil(() => game.noteObjects != notes || notes.Count == 0 || !game.gameObject.activeSelf, 5f));   // the run ended
    }

    /// <summary>
    /// Counts the strike markers currently shown on the rhythm HUD.
    /// </summary>
    static int Strikes => GHUI_Manager.instance.Strikes.Count(s => s.activeSelf);

    [Fact]
    public void J52_BusStagesAt50_75_90PercentWithAStrikeToSpareWin()
    {
        MissionContext ctx = Bus(out New_Main6Extension bus, out GH_TrackSO track);
        Assert.True(MissionScene.Start(ctx));
        Assert.Same(bus.interiorBus.transform, ctx.Player.transform.parent);
        Assert.Same(bus.interiorBus.transform, CameraRewrite.instance.transform.parent);
        ReadOn();

        // Zero of four notes (0%) is short of the first stage's 50%, so the first stage earns a
        // strike and replays. Two of four (50%) then clears it.
        Stage(bus.game, track, 0);
        Assert.Equal(1, Strikes);
        Stage(bus.game, track, 2);
        Assert.True(Engine.RunUntil(() => bus.exteriorBus.activeSelf, 1f));   // the bus is shown from outside between stages
        // Three of four notes is 75% for the second stage, and four of four (100%) meets the third
        // stage's 90%.
        Stage(bus.game, track, 3);
        Stage(bus.game, track, 4);
        Assert.Equal(1, Strikes);

        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 30f));
        Assert.Equal(("WIN", 1, 0), (CenterText, ctx.CompletionCount, ctx.FailureCount));
        // Winning unparents the player and camera from the interior bus and clears the strike
        // markers.
        Assert.Null(ctx.Player.transform.parent);
        Assert.Null(CameraRewrite.instance.transform.parent);
        Assert.Equal(0, Strikes);
    }

    /// <summary>
    /// Each case passes the earlier stages with all four notes and then falls short: 1/4 = 25% &lt;
    /// 50%, 2/4 = 50% &lt; 75%, 3/4 = 75% &lt; 90%.
    /// </summary>
    [Theory]
    [InlineData(1, 1)]
    [InlineData(2, 2)]
    [InlineData(3, 3)]
    public void J52_AStageShortOfItsPercentageIsAStrikeAndReplays(int stage, int hits)
    {
        MissionContext ctx = Bus(out New_Main6Extension bus, out GH_TrackSO track);
        Assert.True(MissionScene.Start(ctx));
        ReadOn();
        for (int s = 1; s < stage; s++) Stage(bus.game, track, 4);
        Stage(bus.game, track, hits);
        Assert.Equal(1, Strikes);
        Assert.IsType<InProgressState>(ctx.state);
        // The failed stage replays, with the mission still in progress.
        Assert.True(Engine.RunUntil(() => bus.game.playing && bus.game.noteObjects.Count > 0, 30f));
    }

    [Fact]
    public void J52_ThreeStrikesCrashTheBusAndLose()
    {
        MissionContext ctx = Bus(out New_Main6Extension bus, out GH_TrackSO track);
        Assert.True(MissionScene.Start(ctx));
        ReadOn();
        // One hit of four (25%) fails the first stage three times, and the third strike sets off
        // the crash.
        for (int i = 0; i < 3; i++) Stage(bus.game, track, 1);
        // The crash is shown by the exterior bus's body turning non-kinematic so that physics
        // takes over.
        Assert.True(Engine.RunUntil(() => !bus.exteriorBus.GetComponent<Rigidbody>().isKinematic, 5f));
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 10f));
        // FailureCount comes first in this tuple, so this checks one failure and no completions.
        Assert.Equal(("LOSE", 1, 0), (CenterText, ctx.FailureCount, ctx.CompletionCount));
        Assert.Equal(0f, ctx.Player.Health.currentValue);
        Assert.Null(ctx.Player.transform.parent);
        Assert.Null(CameraRewrite.instance.transform.parent);
    }

    // ---------------------------------------------------------------- mission 5 (new): briefcase bombs

    static BoxCollider Box(string name, Vector3 at, float size, bool trigger = true)
    {
        // A cube collider of the given edge length; it is a trigger unless `trigger` is false, as
        // for the solid beam.
        var b = new GameObject(name).AddComponent<BoxCollider>();
        b.transform.position = at;
        b.size = Vector3.one * size;
        b.isTrigger = trigger;
        return b;
    }

    static NewMission_05_Extension.BriefcaseBomb Briefcase(string name, Vector3 at)
    {
        // A case is a 2-unit trigger box with a renderer, plus a child particle system for its
        // blast.
        var go = Box(name, at, 2).gameObject;
        go.AddComponent<MeshRenderer>();
        // worldPositionStays false keeps the child's local position at zero, so the blast sits on
        // the case.
        new GameObject(name + "Blast").AddComponent<ParticleSystem>().transform.SetParent(go.transform, false);
        return new NewMission_05_Extension.BriefcaseBomb { gameObject = go };
    }

    /// <summary>
    /// The panel starts inactive and has three readouts, each with a stop button, a result light
    /// and a digit image.
    /// </summary>
    static BombUI2 BombPanel()
    {
        var ui = new GameObject("BombUI2");
        ui.SetActive(false);
        BombUI2 b = ui.AddComponent<BombUI2>();
        b.background = new GameObject("BombBackground");
        // Ten digit sprites are loaded by index, so entry n is the sprite for "Digit" + n.
        b.digitalNumbers = Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("Digit" + i)).ToArray();
        b.components = Enumerable.Range(0, 3).Select(i =>
        {
            var c = new BombUI2.BombComponents
            {
                Button = new GameObject("Stop" + i).AddComponent<Button>(),
                Result = new GameObject("Result" + i).AddComponent<Image>(),
                Readout = new GameObject("Readout" + i).AddComponent<Image>(),
                interval = 0.25f, offset = 0.1f * i, possibleDigits = new[] { 1, 4, 7, 9 },
            };
            // `i` is the Select index parameter, which is fresh on each call, so each button
            // reports its own readout index.
            c.Button.onClick.AddListener(() => b.ButtonPress(i));
            return c;
        }).ToArray();
        return b;
    }

    /// <summary>The player stops each readout as its light shows white (right digit) or black (wrong).</summary>
    static void Disarm(BombUI2 ui, bool right)
    {
        // The panel has to be open and still unresolved before any readout is stopped.
        Assert.True(Engine.RunUntil(() => ui.gameObject.activeSelf && ui.GetResult() == BombUI2.Result.PROCESSING, 10f));
        foreach (var c in ui.components)
        {
            // For a right stop this waits for a white light; for a wrong stop it waits for any
            // other colour.
            Assert.True(Engine.RunUntil(() => (c.Result.color == Color.white) == right, 5f));
            MissionScene.Press(c.Button);
        }
        // Once all three readouts are stopped the panel closes within a second; the extra frame
        // lets the mission react to the result.
        Assert.True(Engine.RunUntil(() => !ui.gameObject.activeSelf, 1f));
        Engine.Frame();
    }

    /// <summary>Enters the trigger and reads the opening lines once they show.</summary>
    static void Begin(MissionContext ctx)
    {
        // Allows up to 6 s after entering the trigger for the opening dialogue to appear.
        MissionScene.Enter(ctx);
        Assert.True(Engine.RunUntil(() => DialogueComic.instance.buttonContainer.activeSelf, 6f));
        ReadOn();
    }

    // Long enough for a physics step, so triggers see the dog whatever the frame's phase.
    static void WalkTo(Vector3 at) { GMRewrite.currentCharacter.transform.position = at; Engine.Run(Time.fixedDeltaTime); }

    /// <summary>
    /// Presses the dig input and waits until the dog's dig tick fires.
    /// </summary>
    static void Dig() { InputController.instance.Dig(); Assert.True(Engine.RunUntil(() => ((PlayerController)GMRewrite.currentCharacter).digTick, 5f)); }

    /// <summary>
    /// Builds mission 5 with 40 dialogue lines and a 120 s clock. The cases are at (30,1,0) and
    /// (30,1,20), the final bomb sits under its origin at (40,1,40), Chloe starts at x 60, the safe
    /// zone is at x 80, and the placement point and blast zone are at (100,1,50). Unused detectors
    /// are parked at x -100.
    /// </summary>
    static MissionContext Briefcases(out NewMission_05_Extension m5)
    {
        MissionContext ctx = MissionScene.Build<NewMission_05_Extension>(c =>
        {
            c.dialogue = Lines(40);
            c.MissionTime = 120;
        }, e =>
        {
            e.RestoreAfter = new[] { new GameObject("Traffic") };
            // Chloe gets an animator, a trigger capsule and a PlayerDetector, which is how she
            // notices the dog nearby.
            e.Escort = Make<NPCController>("Chloe", n =>
            {
                n.gameObject.AddComponent<Animator>();
                var sphere = n.gameObject.AddComponent<CapsuleCollider>();
                sphere.isTrigger = true;
                n.gameObject.AddComponent<PlayerDetector>();
            });
            e.EscortOrigin = Point("ChloeStart", new Vector3(60, 1, 0));
            e.EscortWaitPoint = Point("ChloeWait", new Vector3(60, 1, 30));
            e.woodenBeamsParent = new GameObject("Beams");
            Box("Beam", new Vector3(-60, 1, 0), 2, false).transform.SetParent(e.woodenBeamsParent.transform);
            e.briefcaseBombs = new[] { Briefcase("Case0", new Vector3(30, 1, 0)), Briefcase("Case1", new Vector3(30, 1, 20)) };
            e.FinalBomb = Briefcase("FinalBomb", new Vector3(40, 1, 40));
            e.BombOriginPoint = Point("BombOrigin", new Vector3(40, 1, 40));
            // The final bomb starts as a child of its origin point; the scenario later checks that
            // it moves to the hand socket and then to the placement point.
            e.FinalBomb.transform.SetParent(e.BombOriginPoint);
            e.doors = new NewMission_05_Extension.M05_Door[0];
            e.GameplayUI = InputController.instance.GameplayContainer;
            e.BombUI = BombPanel();
            e.BombUICounter = new[] { new GameObject("Count0"), new GameObject("Count1") };
            (e.NorthWest, e.NorthEast, e.SouthWest, e.SouthEast) = (new GameObject("NW"), new GameObject("NE"), new GameObject("SW"), new GameObject("SE"));
            e.OpponentExplosions = new GameObject("OppBlast").AddComponent<ParticleSystem>();
            e.BlastZoneExplosions = new GameObject("ZoneBlast").AddComponent<ParticleSystem>();
            e.BlastZoneExplosions.transform.SetParent(new GameObject("BlastFx").transform);
            e.OpponentAttackCollider = Box("OppAttack", new Vector3(200, 1, 200), 1);
            e.DebrisDetector = Box("Debris", new Vector3(-100, 1, 0), 2);
            e.EndgameDetector = Box("Endgame", new Vector3(-100, 1, 10), 2);
            e.SafeZone = Box("SafeZone", new Vector3(80, 1, 0), 6);
            e.BombPlacementPoint = Box("Placement", new Vector3(100, 1, 50), 2);
            // The blast zone is a 20-unit cube spanning z 40 to 60, and it starts inactive.
            e.BlastZone = Box("BlastZone", new Vector3(100, 1, 50), 20);
            e.BlastZone.gameObject.SetActive(false);
            e.SecurityDetector = Box("Security", new Vector3(-100, 1, 20), 2).gameObject.AddComponent<PlayerDetector>();
            e.ElectricWires = new Collider[0];
        });
        m5 = (NewMission_05_Extension)ctx.missionExtension;
        InputController.instance.RaceTimer = new GameObject("RaceTimer").AddComponent<Text>();   // the HUD's race clock
        var dog = GMRewrite.currentCharacter;
        // The dog needs a hand socket so the final bomb has somewhere to be carried.
        dog.HandSocket = new GameObject("HandSocket").transform;
        dog.HandSocket.SetParent(dog.transform, false);
        // Set to a known value so the scenarios can check that it is 4 again once the mission
        // ends.
        CameraRewrite.instance.distanceUp = 4;
        return ctx;
    }

    [Fact]
    public void J51_DigAndDefuseTheBriefcasesEscortChloePlaceTheBombAndGetClearWins()
    {
        MissionContext ctx = Briefcases(out NewMission_05_Extension m5);
        // Tilt is set beforehand so the scenario can see the mission switch to top-down control
        // and an orthographic camera, then restore both.
        GMRewrite._controlMethod = (int)CMRewrite.TILT;
        Begin(ctx);
        Assert.Equal((int)CMRewrite.TOP, GMRewrite._controlMethod);
        Assert.True(CameraRewrite.instance.GetCamera.orthographic);

        WalkTo(new Vector3(30, 1, 0));
        Assert.True(InputController.instance.DigButton.interactable);
        Dig();
        Disarm(m5.BombUI, right: true);
        Assert.Equal((BombUI2.Result.DISARMED, "BOMB DEFUSED"), (m5.BombUI.GetResult(), CenterText));
        WalkTo(new Vector3(30, 1, 20));
        Dig();
        // A failed case ends as EXPLODED with "DEFUSAL FAILED", yet the final bomb stays active
        // and the mission goes on.
        Disarm(m5.BombUI, right: false);
        Assert.Equal((BombUI2.Result.EXPLODED, "DEFUSAL FAILED"), (m5.BombUI.GetResult(), CenterText));
        Assert.True(m5.FinalBomb.gameObject.activeSelf);

        WalkTo(new Vector3(60, 1, 5));            // Chloe sees the dog and follows
        ReadOn();
        WalkTo(new Vector3(84, 1, 0));            // across the safe zone; barking calls her over
        InputController.instance.Bark();
        Assert.True(Engine.RunUntil(() => !m5.SafeZone.gameObject.activeSelf, 15f));
        ReadOn();

        WalkTo(new Vector3(40, 1, 40));
        // The half-second pause lets the dog settle at the bomb origin before digging.
        Engine.Run(0.5f);
        Dig();
        Engine.Frame();
        Assert.Same(GMRewrite.currentCharacter.HandSocket, m5.FinalBomb.transform.parent);
        WalkTo(new Vector3(100, 1, 50));
        ReadOn();
        Assert.Same(m5.BombPlacementPoint.transform, m5.FinalBomb.transform.parent);
        // z 100 is well outside the blast zone's z 40 to 60, so the dog survives the fuse.
        WalkTo(new Vector3(100, 1, 100));         // out of the blast zone before the 5 s fuse
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 12f));
        Assert.Equal(("WIN", 1), (CenterText, ctx.CompletionCount));
        Assert.Equal((int)CMRewrite.TILT, GMRewrite._controlMethod);
        Assert.False(CameraRewrite.instance.GetCamera.orthographic);
        Assert.Equal(4f, CameraRewrite.instance.distanceUp);
    }

    [Fact]
    public void J51_TheCountdownRunningOutLosesAndGivesBackControlAndCamera()
    {
        MissionContext ctx = Briefcases(out NewMission_05_Extension m5);
        // Shortening the clock to 3 s lets the countdown run out while the scenario does nothing
        // after the opening dialogue.
        ctx.MissionTime = 3;
        GMRewrite._controlMethod = (int)CMRewrite.PAD;
        Begin(ctx);
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 12f));
        Assert.Equal(("LOSE", 1, 0f), (CenterText, ctx.FailureCount, ctx.Player.Health.currentValue));
        // The pad control method set before the mission is given back after the loss.
        Assert.Equal((int)CMRewrite.PAD, GMRewrite._controlMethod);
        Assert.Equal(4f, CameraRewrite.instance.distanceUp);
    }
}
