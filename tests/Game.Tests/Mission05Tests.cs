/*
 * Builds the mission 5 scene on top of MissionScene and plays it with simulated input, from the
 * trigger to the end of the bomb countdown. Scene fills the extension with four hidden briefcase
 * bombs, a fifth bomb to carry, the boy and safe zone, the security sensor, three wires, doors and
 * the blast zone, and passes back the context and the panel. Begin enters the trigger and reads
 * past the opening dialogue. WalkTo, SniffTo, Dig and Disarm then act as the player, and
 * PlaceTheLastBomb chains them through the whole mission up to the fuse. The facts check winning,
 * losing by blast or timeout, the panel, quitting and retrying, and that control method, camera
 * height and sniff rate come back afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J50: mission 5, the bomb countdown (Mission05Extension, briefcase, BombUI), run from its trigger.</summary>
public class Mission05Tests : World
{
    /// <summary>
    /// Makes an empty object at a world position, used only as a marker transform.
    /// </summary>
    static Transform Point(string name, Vector3 at)
    {
        var t = new GameObject(name).transform;
        t.position = at;
        return t;
    }

    /// <summary>
    /// Makes a cube collider of the given size; it is a trigger unless trigger is false, as it is
    /// for the solid beam.
    /// </summary>
    static BoxCollider Box(string name, Vector3 at, Vector3 size, bool trigger = true)
    {
        var b = new GameObject(name).AddComponent<BoxCollider>();
        b.transform.position = at;
        b.size = size;
        b.isTrigger = trigger;
        return b;
    }

    /// <summary>
    /// Makes a trigger cube with edge size and adds T to it, e.g. size 2 gives a 2×2×2 box centred
    /// on at.
    /// </summary>
    static T Detector<T>(string name, Vector3 at, float size) where T : Component => Box(name, at, Vector3.one * size).gameObject.AddComponent<T>();

    /// <summary>A buried bomb: hidden trigger with its explosion as first child (bombs 0-3 are briefcases).</summary>
    static Transform Bomb(string name, Vector3 at, Mission05Extension m5, bool briefcase)
    {
        // Makes the two-unit trigger cube; its renderer is added but disabled, so the bomb stays
        // unseen.
        var go = Box(name, at, Vector3.one * 2).gameObject;
        go.AddComponent<MeshRenderer>().enabled = false;
        // The blast has to be child 0, because Scene fills explosions with GetChild(0). Passing
        // false keeps a zero local position, so the blast sits on the bomb.
        new GameObject(name + "Blast").AddComponent<ParticleSystem>().transform.SetParent(go.transform, false);
        // A briefcase reads m5.bombUI here, so Panel must have run before Bomb. Scene calls them
        // in that order.
        if (briefcase)
        {
            var b = go.AddComponent<briefcase>();
            b.mission = m5;
            b.bombButtonContainer = m5.bombUI;
        }
        else go.AddComponent<PlayerDetector>();
        return go.transform;
    }

    /// <summary>
    /// Sniff target i is placed at BombAt[i]. The last entry is also the carried bomb's starting
    /// point.
    /// </summary>
    static readonly Vector3[] BombAt = { new(30, 1, 0), new(30, 1, 30), new(0, 1, 40), new(-30, 1, 30), new(-30, 1, -30) };
    /// <summary>
    /// PlacementAt is both the last bomb's destination and the blast zone's centre. The boy starts
    /// at z 80, between the safe zone (z 60) and the sensor (z 100).
    /// </summary>
    static readonly Vector3 PlacementAt = new(60, 1, -60), SecurityAt = new(0, 1, 100), SafeZoneAt = new(0, 1, 60);

    /// <summary>
    /// Builds the inactive bomb panel with three readouts and hands its object to the extension.
    /// </summary>
    static BombUI Panel(Mission05Extension m5)
    {
        var panel = new GameObject("BombUI");
        // The panel starts hidden, so Disarm can wait for it to appear.
        panel.SetActive(false);
        BombUI ui = panel.AddComponent<BombUI>();
        ui.background = new GameObject("Background");
        ui.innerContainer = new GameObject("Inner");
        // Loads digit sprites 0 to 9, with each sprite's index equal to its digit.
        ui.digitalNumbers = Enumerable.Range(0, 10).Select(i => Resources.Load<Sprite>("Digit" + i)).ToArray();
        // Holds four entries, as many as the briefcases. Each Vector3 holds three values, as many
        // as the readouts.
        ui.disarmCodes = new[] { new Vector3(3, 7, 1), new Vector3(2, 2, 2), new Vector3(9, 0, 4), new Vector3(5, 6, 8) };
        ui.possibleDigits = Enumerable.Repeat(new Vector3(4, 5, 6), 4).ToArray();
        ui.intervals = Enumerable.Repeat(new Vector3(0.3f, 0.25f, 0.2f), 4).ToArray();
        ui.missionExtension = m5;
        // Builds one component per readout, each with a stop button, a result light and a readout
        // image.
        ui.components = Enumerable.Range(0, 3).Select(i =>
        {
            var c = new BombUI.BombInterfaceComponent { button = new GameObject("Stop" + i).AddComponent<Button>(), result = new GameObject("Result" + i).AddComponent<Image>(),
                                                        readout = new GameObject("Readout" + i).AddComponent<Image>(), digitCycle = new List<Sprite>() };
            // Select gives each call its own i, so buttons 0, 1 and 2 call BombButton(0), (1) and
            // (2).
            c.button.onClick.AddListener(() => ui.BombButton(i));
            return c;
        }).ToArray();
        // Bomb later reads this object and hands it to each briefcase.
        m5.bombUI = panel;
        return ui;
    }

    /// <summary>Mission 5's scene: four briefcases and the carried bomb, the boy and safe zone, the security
    /// sensor, three wires across the guard's path, doors, blast zone and placement point.</summary>
    static MissionContext Scene(out Mission05Extension m5, out BombUI ui, float startTime = 300, bool isolateFromTilt = false)
    {
        // Out parameters cannot be assigned inside a lambda, so the panel goes through this local
        // and is copied to ui after Build returns.
        BombUI panel = null;
        MissionContext ctx = MissionScene.Build<Mission05Extension>(c =>
        {
            // Forty identical cues, so every dialogue index the mission uses has a line. ReadOn
            // pages through them.
            c.dialogue = Enumerable.Range(0, 40).Select(i => new ComicLine { line = "cue " + i, speaker = ComicLine.character.CHLOE, speakerOnLeft = true, newStart = true }).ToArray();
            // The guard starts at z 150, north of the wires at z 130, 125 and 120, so reaching the
            // sensor takes it across all three.
            c.OpponentStart.position = new Vector3(0, 1, 150);
        }, e =>
        {
            // The scene's inspector values (the class has no parameterless constructor to set them).
            (e.startTime, e.topdownCameraDistance, e.topdownSniffMoveRate, e.isolateFromTilt) = (startTime, 30, 20, isolateFromTilt);
            e.InteractMenu = new GameObject("InteractMenu");
            e.controlTray = new GameObject("ControlTray");
            // Panel has to run before the bombs are made, because Bomb reads e.bombUI.
            panel = Panel(e);
            // Bombs 0–3 become briefcases (i < 4); bomb 4 does not.
            e.sniffTargets = BombAt.Select((at, i) => Bomb("Bomb" + i, at, e, i < 4)).ToList();
            e.Bomb4_StartingPoint = Point("Bomb4Start", BombAt[4]);
            // Bomb 4 hangs under its start point at first. PlaceTheLastBomb later checks that it
            // moves to the dog's HandSocket and then to the placement point.
            e.sniffTargets[4].SetParent(e.Bomb4_StartingPoint);
            // Only bomb 0 is active at the start. Bombs 1–4 wait for the mission to show them.
            for (int i = 1; i < 5; i++) e.sniffTargets[i].gameObject.SetActive(false);
            // Each explosion is the ParticleSystem that Bomb made as child 0.
            e.explosions = e.sniffTargets.Select(t => t.GetChild(0).GetComponent<ParticleSystem>()).ToList();
            e.bombIndicators = Enumerable.Range(0, 5).Select(i => new GameObject("Indicator" + i)).ToArray();
            // The placement detector is two units wide and starts hidden.
            e.bombPlacementPoint = Detector<PlayerDetector>("Placement", PlacementAt, 2).gameObject;
            e.bombPlacementPoint.SetActive(false);
            // Makes the blast zone, a 20-unit cube at PlacementAt that reaches 10 units each way.
            var blast = Box("BlastZone", PlacementAt, Vector3.one * 20);
            blast.enabled = false;
            // The collider is disabled, so the detector's flag is set here rather than by contact.
            blast.gameObject.AddComponent<PlayerDetector>().detected = true;
            blast.gameObject.AddComponent<ParticleSystem>();
            blast.transform.SetParent(new GameObject("BlastFx").transform);
            e.blastZone = blast.gameObject;
            // The debris and endgame detectors sit at x −200, away from every place the dog is
            // moved to.
            e.debrisDetector = Detector<PlayerDetector>("Debris", new Vector3(-200, 1, 0), 2);
            e.endgameDetector = Detector<PlayerDetector>("Endgame", new Vector3(-200, 1, 20), 2);
            e.securityDetector = Detector<PlayerDetector>("Security", SecurityAt, 2);
            // The safe zone is a 6-unit trigger that compares against the Boy tag set below.
            e.safeZone = Detector<TagDetector>("SafeZone", SafeZoneAt, 6);
            e.safeZone.compareTo = "Boy";
            e.boyStart = Point("BoyStart", new Vector3(0, 1, 80));
            e.boy = Make<NPCController>("Boy", n =>
            {
                // This tag matches safeZone.compareTo.
                n.gameObject.tag = "Boy";
                n.gameObject.AddComponent<Animator>();
                n.gameObject.AddComponent<CapsuleCollider>().isTrigger = true;
                n.gameObject.AddComponent<PlayerDetector>();
                n.transform.position = e.boyStart.position;
            });
            // The boy stays hidden at the start.
            e.boy.gameObject.SetActive(false);
            (e.boyEnd, e.boyWaypoint, e.OpponentWaypoint, e.PlayerWaypoint) = (Point("BoyEnd", Vector3.zero), Point("BoyWay", Vector3.zero), Point("GuardWay", Vector3.zero), Point("DogWay", Vector3.zero));
            e.woodBeams = new GameObject("Beams");
            // The one solid (non-trigger) beam is placed far off, under woodBeams.
            Box("Beam", new Vector3(-200, 1, -200), Vector3.one * 2, false).transform.SetParent(e.woodBeams.transform);
            e.wires = Enumerable.Range(0, 3).Select(i =>
            {
                // Each wire is 60 wide and lies across the guard's path from z 150 southward. It
                // detects the Guard tag that Scene gives the opponent.
                var w = Box("Wire" + i, new Vector3(0, 1, 130 - 5 * i), new Vector3(60, 4, 1)).gameObject;
                w.AddComponent<TagDetector>().compareTo = "Guard";
                w.AddComponent<PlayerDetector>();
                // The wires stay hidden until the lockdown; PlaceTheLastBomb checks they are
                // hidden again after the guard is gone.
                w.SetActive(false);
                return w;
            }).ToArray();
            // There are two doors. The second moves on axis 1 and closes at −10.
            e.doors = new[] { new Mission05Extension.M05_Door { trans = Point("DoorN", new Vector3(200, 1, 0)), closedValue = 10 },
                              new Mission05Extension.M05_Door { trans = Point("DoorE", new Vector3(200, 1, 50)), axisIndex = 1, closedValue = -10 } };
            (e.enemyIndicatorNorthwest, e.enemyIndicatorNortheast, e.enemyIndicatorSouthwest, e.enemyIndicatorSoutheast) = (new GameObject("NW"), new GameObject("NE"), new GameObject("SW"), new GameObject("SE"));
            e.opponentSmoke = new GameObject("Smoke").AddComponent<ParticleSystem>();
            e.opponentExplosions = new GameObject("GuardBlast").AddComponent<ParticleSystem>();
        });
        m5 = (Mission05Extension)ctx.missionExtension;
        ui = panel;
        // The guard: body mesh first, then its other parts; it appears at the lockdown.
        NPCController guard = (NPCController)ctx.Opponent;
        // This tag matches each wire's TagDetector.
        guard.gameObject.tag = "Guard";
        // Adds three children; child 0, the body, gets the skinned mesh renderer and material.
        for (int i = 0; i < 3; i++) new GameObject("GuardPart" + i).transform.SetParent(guard.transform, false);
        guard.transform.GetChild(0).gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Skin"));
        // The guard stays hidden until the sensor is reached.
        guard.gameObject.SetActive(false);
        // The HUD's race clock and centre text, the dog's body mesh, hand socket and sniff trail.
        InputController.instance.RaceTimer = new GameObject("RaceTimer").AddComponent<Text>();
        InputController.instance.CenterScreenText = new GameObject("BombText").AddComponent<Text>();
        var dog = (PlayerController)GMRewrite.currentCharacter;
        var body = new GameObject("Body");
        body.AddComponent<SkinnedMeshRenderer>();
        body.transform.SetParent(dog.transform, false);
        // Puts the body first so it is the dog's child 0.
        body.transform.SetAsFirstSibling();
        dog.HandSocket = new GameObject("HandSocket").transform;
        dog.HandSocket.SetParent(dog.transform, false);
        // The sniff trail gets a CharacterController to move with.
        dog.sniff.AddComponent<CharacterController>();
        // Sets free-roam values of sniff rate 6 and camera height 4. The mission uses 20 and 30,
        // and AssertGivenBack checks that 4 and 6 come back.
        dog.sniffMoveRate = 6;
        CameraRewrite.instance.distanceUp = 4;
        return ctx;
    }

    /// <summary>
    /// Pages through open dialogue. It returns at once if no dialogue is showing.
    /// </summary>
    static void ReadOn()
    {
        while (DialogueComic.instance.buttonContainer.activeSelf) DialogueComic.instance.Next();
    }

    /// <summary>
    /// Enters the trigger, waits up to 6 seconds for the first dialogue, then reads through it.
    /// </summary>
    static void Begin(MissionContext ctx)
    {
        MissionScene.Enter(ctx);
        Assert.True(Engine.RunUntil(() => DialogueComic.instance.buttonContainer.activeSelf, 6f));
        ReadOn();
    }

    /// <summary>The dog is put there and stands a moment (physics steps at 50 per second).</summary>
    static void WalkTo(Vector3 at) { GMRewrite.currentCharacter.transform.position = at; Engine.Run(0.1f); }

    /// <summary>The player sniffs and follows the trail to where it settles.</summary>
    static void SniffTo(Transform bomb)
    {
        // Sniffs, then follows the trail until it comes within 1 unit of the bomb.
        var dog = (PlayerController)GMRewrite.currentCharacter;
        InputController.instance.Sniff();
        Vector3 trail = default;
        // Trail is assigned inside the condition, so it holds the position read on the passing
        // frame. The dog is then moved there.
        Assert.True(Engine.RunUntil(() => dog.sniff.activeSelf && Vector3.Distance(trail = dog.sniff.transform.position, bomb.position) <= 1f, 20f));
        WalkTo(trail);
    }

    static void Dig()
    {
        // Dig must be offered before it is pressed.
        Assert.True(InputController.instance.DigButton.interactable);
        InputController.instance.Dig();
        // Waits up to 6 seconds for the dig to finish.
        Assert.True(Engine.RunUntil(() => !((PlayerController)GMRewrite.currentCharacter).digging, 6f));
    }

    /// <summary>Stops each readout while its light is white (its code shows); returns the time added.</summary>
    static float Disarm(BombUI ui, Mission05Extension m5)
    {
        // The panel must open within 2 seconds of the dig.
        Assert.True(Engine.RunUntil(() => ui.gameObject.activeSelf, 2f));
        // Timer plus Time.time stays the same while the clock simply runs. E.g. timer 200 at time
        // 50 gives 250; if 50 seconds are added it becomes 300, and bonus is 50.
        float clock = m5.timer + Time.time;
        foreach (var c in ui.components)
        {
            // Waits up to 10 seconds for each light to turn white before pressing its button.
            Assert.True(Engine.RunUntil(() => c.result.color == Color.white, 10f));
            MissionScene.Press(c.button);
        }
        // Runs one frame so the added time shows in timer.
        Engine.Frame();
        float bonus = m5.timer + Time.time - clock;
        // The panel must close within 3 seconds after the last press.
        Assert.True(Engine.RunUntil(() => !ui.gameObject.activeSelf, 3f));
        return bonus;
    }

    /// <summary>Disarms the four briefcases, survives the lockdown, escorts the boy, then carries the
    /// last bomb to its place and reads the fuse line.</summary>
    static void PlaceTheLastBomb(MissionContext ctx, Mission05Extension m5, BombUI ui)
    {
        // Runs the whole mission in order up to the fuse line, for the tests that end with the
        // fuse.
        Begin(ctx);
        // Whatever the test set before, the mission switches to TOP.
        Assert.Equal((int)CMRewrite.TOP, GMRewrite._controlMethod);
        // Checks for 30 and 20, the top-down values Scene gives the extension.
        Assert.Equal((30f, 20f), (CameraRewrite.instance.distanceUp, ((PlayerController)GMRewrite.currentCharacter).sniffMoveRate));
        for (int i = 0; i < 4; i++)
        {
            SniffTo(m5.sniffTargets[i]);
            Dig();
            // Expects 3 readouts × 10 plus 20 = 50 seconds, within 2 decimal places.
            Assert.Equal(50f, Disarm(ui, m5), 2);   // 10 a readout, 20 for the bomb
            Assert.Equal(i + 1, m5.bombComplete);
        }

        // Reaching the sensor must bring out the guard.
        WalkTo(SecurityAt);                        // the sensor: the guard comes, doors shut
        Assert.True(ctx.Opponent.gameObject.activeSelf);
        ReadOn();
        // ReadOn runs inside the condition to page any dialogue that opens while the guard walks
        // the wires.
        Assert.True(Engine.RunUntil(() => { ReadOn(); return !ctx.Opponent.gameObject.activeSelf; }, 20f));   // zapped by the three wires
        Assert.All(m5.wires, w => Assert.False(w.activeSelf));

        // Stands 2 units south of the safe zone's centre, inside its 6-unit box.
        WalkTo(SafeZoneAt + new Vector3(0, 0, -2));   // the boy is near; barking calls him into the safe zone
        ReadOn();
        InputController.instance.Bark();
        // Waits up to 15 seconds; the safe zone's object is deactivated once the boy reaches it.
        Assert.True(Engine.RunUntil(() => !m5.safeZone.gameObject.activeSelf, 15f));
        ReadOn();

        SniffTo(m5.sniffTargets[4]);
        Dig();
        // Runs one frame so the dug bomb is attached to the hand.
        Engine.Frame();
        Assert.Same(GMRewrite.currentCharacter.HandSocket, m5.sniffTargets[4].parent);
        WalkTo(PlacementAt);
        // Arriving at the placement point must open dialogue within 1 second.
        Assert.True(Engine.RunUntil(() => DialogueComic.instance.buttonContainer.activeSelf, 1f));
        ReadOn();
        Assert.Same(m5.bombPlacementPoint.transform, m5.sniffTargets[4].parent);
        Engine.Frame();
    }

    /// <summary>
    /// Reads the text of the CenterScreenText singleton, where the context's WinMessage or
    /// LoseMessage appears.
    /// </summary>
    static string CenterText => CenterScreenText.instance.GetComponent<Text>().text;

    /// <summary>
    /// Checks that the given control method is back, along with camera height 4 and sniff rate 6
    /// from Scene and an orthographic size of 10.
    /// </summary>
    static void AssertGivenBack(int control)
    {
        Assert.Equal(control, GMRewrite._controlMethod);
        Assert.Equal((4f, 6f), (CameraRewrite.instance.distanceUp, ((PlayerController)GMRewrite.currentCharacter).sniffMoveRate));
        Assert.Equal(10f, CameraRewrite.instance.GetCamera.orthographicSize);
    }

    [Fact]
    public void J50_DisarmEachBombSurviveTheLockdownPlaceTheLastBombAndGetClearWins()
    {
        MissionContext ctx = Scene(out Mission05Extension m5, out BombUI ui);
        // Starts in TILT, so the win must hand TILT back.
        GMRewrite._controlMethod = (int)CMRewrite.TILT;
        PlaceTheLastBomb(ctx, m5, ui);
        // The fuse left after placing must be between 4 and 5 seconds.
        Assert.InRange(m5.timer, 4f, 5f);          // the fuse
        // Moves 40 units north of the placement point, outside the blast zone's 10-unit reach.
        WalkTo(PlacementAt + new Vector3(0, 0, 40));
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 15f));
        // Expects WIN and exactly one completion.
        Assert.Equal(("WIN", 1), (CenterText, ctx.CompletionCount));
        AssertGivenBack((int)CMRewrite.TILT);
    }

    [Fact]
    public void J50_EachBombDugUpShowsThePanelWithItsBackground()
    {
        MissionContext ctx = Scene(out Mission05Extension m5, out BombUI ui);
        Begin(ctx);
        // Checks the first two bombs, each with its own dig and disarm.
        for (int i = 0; i < 2; i++)
        {
            SniffTo(m5.sniffTargets[i]);
            Dig();
            Assert.True(Engine.RunUntil(() => ui.gameObject.activeSelf, 2f));
            Assert.True(ui.background.activeSelf);
            Disarm(ui, m5);
        }
    }

    [Fact]
    public void J50_StayingInTheBlastZoneLoses()
    {
        MissionContext ctx = Scene(out Mission05Extension m5, out BombUI ui);
        // The dog stays at PlacementAt, inside the blast zone, until the fuse ends.
        PlaceTheLastBomb(ctx, m5, ui);
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 15f));
        // Expects LOSE, one failure and no completion.
        Assert.Equal(("LOSE", 1, 0), (CenterText, ctx.FailureCount, ctx.CompletionCount));
    }

    [Theory]
    [InlineData(false, CMRewrite.PAD)]
    [InlineData(true, CMRewrite.TILT)]   // the mission swaps tilt for the stick; tilt comes back after
    public void J50_TheTimerRunningOutLosesAndGivesBackControlCameraAndSniffRate(bool isolateFromTilt, CMRewrite control)
    {
        // A 3-second start time lets the timer run out within the 12-second wait.
        MissionContext ctx = Scene(out _, out _, startTime: 3, isolateFromTilt: isolateFromTilt);
        GMRewrite._controlMethod = (int)control;
        Begin(ctx);
        // Whether the setting was PAD or TILT, the mission uses TOP.
        Assert.Equal((int)CMRewrite.TOP, GMRewrite._controlMethod);
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 12f));
        Assert.Equal(("LOSE", 1, 0), (CenterText, ctx.FailureCount, ctx.CompletionCount));
        AssertGivenBack((int)control);
    }

    [Fact]
    public void J50_ADigBackInFreeroamOpensNoBombForSomeoneElseAtTheBriefcase()
    {
        // Lets the mission time out first, then digs in free roam.
        MissionContext ctx = Scene(out _, out BombUI ui, startTime: 3);
        Begin(ctx);
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 12f));
        Dig();
        // A passer-by standing on briefcase 0 must not open the panel within half a second.
        Make<NPCController>("PasserBy", n => { n.gameObject.AddComponent<Animator>(); n.transform.position = BombAt[0]; });
        Engine.Run(0.5f);
        Assert.False(ui.gameObject.activeSelf);
    }

    [Fact]
    public void J50_AQuitFromThePauseMenuGivesBackControlCameraAndSniffRate()
    {
        MissionContext ctx = Scene(out _, out _, startTime: 3);
        Begin(ctx);
        // Uses the quit path, which J36 shows counts no failure.
        ctx.ExitToFreeroam();   // quit from the pause menu
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 12f));
        AssertGivenBack((int)CMRewrite.PAD);

        // Waits 1.5 seconds before re-entering, as J36 does between plays.
        Engine.Run(1.5f);
        Begin(ctx);             // the retry: its time runs out
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, 12f));
        AssertGivenBack((int)CMRewrite.PAD);
    }
}
