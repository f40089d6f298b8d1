/*
 * Runs story missions 2-4, 2-5, 3 and 4 end to end inside MissionScene. Each mission has a builder
 * that makes its trigger boxes and marker points, then hands two callbacks to MissionScene.Build:
 * one fills the mission context (dialogue, start positions, objects to enable), the other fills
 * the mission extension. The tests call the builder and Hud, start the mission, move the dog by
 * teleporting it one frame at a time, and read dialogue through with Talk. They then assert on the
 * dialogue text, HUD, camera, render settings and score, and finish by checking the log for
 * errors.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Story missions 2-4, 2-5, 3 and 4 (J46-J49), each run in the MissionScene free-roam scene.</summary>
public class StoryMissionTests2 : World
{
    // ---- scene pieces the missions add to MissionScene's ----

    /// <summary>Dialogue of n lines whose blocks start at the given cues (a block ends at the next start).</summary>
    static ComicLine[] Lines(int n, params int[] starts) => Enumerable.Range(0, n).Select(i =>
        new ComicLine { line = "L" + i, speaker = ComicLine.character.PUMP, speakerOnLeft = true, newStart = starts.Contains(i) }).ToArray();

    /// <summary>Presses Next until the dialogue box closes.</summary>
    static void Talk()
    {
        // Asserting the box is open first makes a Talk with no dialogue fail instead of passing
        // silently.
        DialogueComic d = DialogueComic.instance;
        Assert.True(d.buttonContainer.activeSelf);
        // The cap of 100 presses ends the loop even if the dialogue never closes, and the frame
        // after it lets the closing take effect before the caller asserts.
        for (int i = 0; i < 100 && d.buttonContainer.activeSelf; i++) d.Next();
        Engine.Frame();
    }

    /// <summary>
    /// True while the dialogue's Next buttons are showing, which the tests use as "a talk is open".
    /// </summary>
    static bool Talking => DialogueComic.instance.buttonContainer.activeSelf;

    /// <summary>
    /// Makes a trigger box; the position is set in world space after parenting, so a parent never
    /// moves where the box lands.
    /// </summary>
    static BoxCollider Box(string name, Vector3 at, Vector3 size, bool active = true, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent);
        go.transform.position = at;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        // Activation is set last, so an inactive box still gets its size and trigger flag.
        go.SetActive(active);
        return box;
    }

    /// <summary>
    /// A bare transform used only as a position marker.
    /// </summary>
    static Transform Point(string name, Vector3 at)
    {
        var t = new GameObject(name).transform;
        t.position = at;
        return t;
    }

    /// <summary>The dog runs to a place (one frame).</summary>
    static void Go(Vector3 to)
    {
        // A teleport rather than a walk; the single frame lets the mission react to the new
        // position before the test asserts.
        GMRewrite.currentCharacter.transform.position = to;
        Engine.Frame();
    }

    /// <summary>The HUD parts the story missions use, and the buttons wired as the scene wires them.</summary>
    static InputController Hud()
    {
        // Fills HUD fields with fresh objects, so the missions have something to write to.
        InputController hud = InputController.instance;
        hud.RaceTimer = new GameObject("RaceTimer").AddComponent<Text>();
        hud.RacePlacement = new GameObject("RacePlacement").AddComponent<Text>();
        hud.HealthDamage = new GameObject("HealthDamage");
        hud.Burning = new GameObject("Burning");
        // With these listeners, MissionScene.Press on Catch or Dig runs FPCatch or Dig just as a
        // tap would.
        hud.CatchButton.onClick.AddListener(hud.FPCatch);
        hud.DigButton.onClick.AddListener(hud.Dig);
        // Four map fragments start hidden, so the J46 win can be seen turning them on and the
        // return to free roam turning them off.
        DialogueComic.instance.mapFragments = Enumerable.Range(0, 4).Select(i => new GameObject("MapFragment" + i)).ToArray();
        foreach (var f in DialogueComic.instance.mapFragments) f.SetActive(false);
        return hud;
    }

    /// <summary>
    /// Waits up to 6 seconds for the outside-mission state and returns false on a timeout, which
    /// each caller asserts.
    /// </summary>
    static bool BackInFreeRoam(MissionContext ctx) => Engine.RunUntil(() => ctx.state is OutsideMissionState, 6f);

    static string CenterText => CenterScreenText.instance.GetComponent<Text>().text;

    /// <summary>
    /// Lines that are null are skipped; any line beginning with Error or Exception fails the test.
    /// </summary>
    static void NoErrors() => Assert.DoesNotContain(Debug.logged, l => l != null && (l.StartsWith("Error") || l.StartsWith("Exception")));

    // ---- J46 mission 2-4: catch the hotdog, then reach the finish ----

    static MissionContext Mission24()
    {
        // The hotdog is a Catchable template kept inactive; Hotdogs() finds its copies by the
        // "(Clone)" name Unity gives them.
        var hotdog = new GameObject("Hotdog");
        hotdog.tag = "Catchable";
        hotdog.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        hotdog.SetActive(false);
        // The talk boxes span z 13-17 and z 18-22, so the start at z 10 is in neither, and z 15
        // and z 20 each land inside one.
        BoxCollider talk1 = Box("DialogBoundary01", new Vector3(0, 1, 15), Vector3.one * 4);
        BoxCollider talk2 = Box("DialogBoundary02", new Vector3(0, 1, 20), Vector3.one * 4);
        return MissionScene.Build<NewMission_02_4_Extension>(c =>
        {
            // Forty lines L0-L39 with blocks at L8, L12, L26 and L37: the intro is L0-L7, then the
            // two talk boxes, the catch and the finish.
            c.dialogue = Lines(40, 8, 12, 26, 37);
            c.PlayerStart.position = new Vector3(0, 1, 10);
            c.OpponentStart.position = new Vector3(0, 1, 30);
            // A hand socket one unit above the opponent, parented without keeping world position.
            c.Opponent.HandSocket = new GameObject("Hand").transform;
            c.Opponent.HandSocket.SetParent(c.Opponent.transform, false);
            c.Opponent.HandSocket.localPosition = Vector3.up;
            // Both talk boxes are enabled with the mission.
            c.EnableThese = new[] { talk1.gameObject, talk2.gameObject };
        }, x =>
        {
            (x.poolSize, x.throwRate, x.throwHeight, x.throwSpeed) = (4, 4f, 10f, 1f);
            x.HotdogPrefab = hotdog;
            x.DialogBoundary01 = talk1;
            x.DialogBoundary02 = talk2;
            // The throw box spans z 18-24, so z 22, where ToTheThrowZone ends, is inside it.
            x.ThrowBoundary = Box("ThrowBoundary", new Vector3(0, 1, 21), new Vector3(10, 4, 6));
            // The finish starts inactive and is expected to open only after a catch.
            x.finishLine = Box("Finish", new Vector3(20, 1, 10), Vector3.one * 4, active: false);
        });
    }

    static NewMission_02_4_Extension Ext24(MissionContext ctx) => (NewMission_02_4_Extension)ctx.missionExtension;

    /// <summary>From the start, through both talks, to the throw zone with throwing begun.</summary>
    static void ToTheThrowZone(MissionContext ctx)
    {
        // The dog cannot move until the intro block is read.
        Assert.True(MissionScene.Start(ctx));
        Assert.False(ctx.Player.canMove);
        Talk();
        Assert.True(ctx.Player.canMove);
        // Entering each talk box opens its block, checked by its first line.
        Go(new Vector3(0, 1, 15));
        Assert.Equal("L8", DialogueComic.instance.textLeft.GetComponent<Text>().text);
        Talk();
        Go(new Vector3(0, 1, 20));
        Assert.Equal("L12", DialogueComic.instance.textLeft.GetComponent<Text>().text);
        Talk();
        Go(new Vector3(0, 1, 22));
    }

    /// <summary>The hotdogs in flight (out of the pool).</summary>
    static GameObject[] Hotdogs() => UnityEngine.Object.FindObjectsOfType<BoxCollider>().Select(b => b.gameObject).Where(g => g.name == "Hotdog(Clone)").ToArray();

    [Fact]
    public void J46_CatchingAThrownHotdogOpensTheFinishWhichWins()
    {
        MissionContext ctx = Mission24();
        InputController hud = Hud();
        GMRewrite.SetScore(0);
        ToTheThrowZone(ctx);
        Assert.True(hud.CatchButton.gameObject.activeSelf);

        // Look (first person) from the pad, pad pushed up toward the arc, and tap Catch until the hotdog is in the hand.
        hud.FPLook();
        // Looking from the pad switches to control method 2; the win restores 0.
        Assert.Equal(2, GMRewrite._controlMethod);
        StoryMissionTests1.Stick(ahead: true);
        // Presses Catch every frame for up to 15 seconds until the player holds something.
        Assert.True(Engine.RunUntil(() => { MissionScene.Press(hud.CatchButton); return ctx.Player.catchObject; }, 15f));
        StoryMissionTests1.Stick(ahead: false);
        Engine.Frame();
        // The catch opens the L26 block.
        Assert.Equal("L26", DialogueComic.instance.textLeft.GetComponent<Text>().text);
        Talk();
        // A short wait after that talk, after which the finish is open and normal control is back.
        Engine.Run(0.3f);
        Assert.True(Ext24(ctx).finishLine.gameObject.activeSelf);
        Assert.True(ctx.Player.canMove);
        Assert.Equal(0, GMRewrite._controlMethod);

        Go(new Vector3(20, 1, 10));
        // The finish plays block L37 and shows all map fragments.
        Assert.Equal("L37", DialogueComic.instance.textLeft.GetComponent<Text>().text);
        Assert.All(DialogueComic.instance.mapFragments, f => Assert.True(f.activeSelf));
        Talk();
        Assert.True(BackInFreeRoam(ctx));
        // The score started at 0, so 500 is what this one win awarded; the completion count goes
        // from 0 to 1.
        Assert.Equal(("WIN", true, 1, 500), (CenterText, ctx.MissionCompleted, ctx.CompletionCount, GMRewrite.GetScore()));
        Assert.False(Ext24(ctx).finishLine.gameObject.activeSelf);
        Assert.All(DialogueComic.instance.mapFragments, f => Assert.False(f.activeSelf));
        Assert.True(hud.JumpButton.gameObject.activeSelf);
        Assert.Null(((PlayerController)ctx.Player).sniffTarget);
        NoErrors();
    }

    [Fact]
    public void J46_UncaughtHotdogsKeepComingAndTheFinishStaysShut()
    {
        MissionContext ctx = Mission24();
        Hud();
        ToTheThrowZone(ctx);
        // Waits for the first thrown hotdog, then times the next one.
        Assert.True(Engine.RunUntil(() => Hotdogs().Length == 1, 5f));
        GameObject first = Hotdogs()[0];
        float thrown = Time.time;
        Assert.True(Engine.RunUntil(() => Hotdogs().Length == 2, 5f));   // the next one, throwRate later
        // The gap matches throwRate (4 seconds), to one decimal place.
        Assert.Equal(4f, Time.time - thrown, 1);
        // An uncaught hotdog lands and is deactivated within 8 seconds.
        Assert.True(Engine.RunUntil(() => !first.activeSelf, 8f));       // the first lands and goes back to the pool

        // The finish is still inactive, so reaching its place ends nothing and no talk opens.
        Go(new Vector3(20, 1, 10));
        Engine.Run(1f);
        Assert.IsType<InProgressState>(ctx.state);
        Assert.False(Talking);
        Assert.False(ctx.Win);
        NoErrors();
    }

    [Fact]
    public void J46_LeavingMidwayIsNoWinAndTheRetryStartsTheTalksAgain()
    {
        MissionContext ctx = Mission24();
        InputController hud = Hud();
        ToTheThrowZone(ctx);
        // Leaving midway shows LOSE but leaves FailureCount at 0.
        ctx.ExitToFreeroam();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal(("LOSE", false, 0), (CenterText, ctx.MissionCompleted, ctx.FailureCount));
        Assert.True(hud.JumpButton.gameObject.activeSelf);

        // Waits, then moves to z -40, clear of every box this mission made, before running the
        // whole approach again.
        Engine.Run(1.5f);
        Go(new Vector3(0, 1, -40));
        ToTheThrowZone(ctx);
        Assert.True(hud.CatchButton.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => Hotdogs().Any(), 5f));
        NoErrors();
    }

    // ---- J47 mission 2-5: dig at the spot, the pup comes out ----

    static MissionContext Mission25(out NPCController pup)
    {
        // Set inside the extension callback, so the pup can be handed out after Build returns.
        NPCController bentley = null;
        var ctx = MissionScene.Build<Mission02_5Extension>(c =>
        {
            // Fourteen lines with a block at L11, the talk after the dig.
            c.dialogue = Lines(14, 11);
            c.PlayerStart.position = new Vector3(0, 1, 10);
        }, x =>
        {
            // The dig spot spans z 18.5-21.5 in a cube 3 units on a side.
            x.FinishLine = Box("DigSpot", new Vector3(0, 1, 20), Vector3.one * 3).transform;
            bentley = Make<NPCController>("Bentley", n => n.gameObject.AddComponent<Animator>());
            bentley.SetMovement(MovementBase.CreateWander());
            // The pup starts hidden with a wander movement; the test later checks the same
            // movement object is still set.
            bentley.gameObject.SetActive(false);
            x.PlayerBentley = bentley;
            // The pup is expected to go from BentleyStart toward BentleyEnd, and the camera to sit
            // at CameraPos meanwhile.
            x.BentleyStart = Point("BentleyStart", new Vector3(5, 1, 25));
            x.BentleyEnd = Point("BentleyEnd", new Vector3(5, 1, 22));
            x.CameraPos = Point("CameraPos", new Vector3(10, 6, 20));
        });
        pup = bentley;
        return ctx;
    }

    [Fact]
    public void J47_DiggingAtTheSpotBringsThePupOutWinsAndRestoresTheCamera()
    {
        MissionContext ctx = Mission25(out NPCController pup);
        InputController hud = Hud();
        MovementBase pupMove = pup.movement;
        Assert.True(MissionScene.Start(ctx));
        Talk();
        // Kept so the test can check that the same camera mode comes back after the cutscene.
        BaseCameraMode follow = CameraRewrite.instance.GetCameraMode;
        Assert.NotNull(follow);

        Go(new Vector3(0, 1, 20));
        MissionScene.Press(hud.DigButton);
        // Digging shows the pup; the camera then has no mode and sits at CameraPos, the gameplay
        // HUD is hidden and the dog stands at PlayerEnd.
        Assert.True(Engine.RunUntil(() => pup.gameObject.activeSelf, 6f));
        Assert.Null(CameraRewrite.instance.GetCameraMode);
        Assert.Equal(new Vector3(10, 6, 20), CameraRewrite.instance.transform.position);
        Assert.False(hud.GameplayContainer.activeSelf);
        Assert.Equal(ctx.PlayerEnd.position, ctx.Player.transform.position);
        // When the L11 talk opens, the pup is at BentleyEnd and hidden again with its movement
        // unchanged.
        Assert.True(Engine.RunUntil(() => Talking, 10f));
        Assert.Equal(new Vector3(5, 1, 22), pup.transform.position);
        Assert.False(pup.gameObject.activeSelf);
        Assert.Same(pupMove, pup.movement);
        Assert.Equal("L11", DialogueComic.instance.textLeft.GetComponent<Text>().text);

        Talk();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal(("WIN", true, 1), (CenterText, ctx.MissionCompleted, ctx.CompletionCount));
        Assert.Same(follow, CameraRewrite.instance.GetCameraMode);
        Assert.True(hud.GameplayContainer.activeSelf);
        // The dig spot is active again after the win.
        Assert.True(((Mission02_5Extension)ctx.missionExtension).FinishLine.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void J47_TheDigButtonShowsOnlyAtTheSpotAndLeavingIsNoWin()
    {
        MissionContext ctx = Mission25(out NPCController pup);
        InputController hud = Hud();
        Assert.True(MissionScene.Start(ctx));
        Talk();
        // z 12 lies outside the dig spot, so Jump shows and Dig does not.
        Go(new Vector3(0, 1, 12));
        Assert.True(hud.JumpButton.gameObject.activeSelf);
        Assert.False(hud.DigButton.gameObject.activeSelf);
        Go(new Vector3(0, 1, 20));
        Assert.True(hud.DigButton.gameObject.activeSelf);
        Go(new Vector3(0, 1, 12));
        Assert.True(hud.JumpButton.gameObject.activeSelf);
        // Five seconds without digging bring no pup, and the mission goes on.
        Engine.Run(5f);
        Assert.False(pup.gameObject.activeSelf);
        Assert.IsType<InProgressState>(ctx.state);

        ctx.ExitToFreeroam();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal(("LOSE", false), (CenterText, ctx.MissionCompleted));
        // Leaving keeps a camera mode, since the cutscene never ran.
        Assert.NotNull(CameraRewrite.instance.GetCameraMode);
        Assert.True(((Mission02_5Extension)ctx.missionExtension).FinishLine.gameObject.activeSelf);
        NoErrors();
    }

    // ---- J48 mission 3: the checkpoint race ----

    /// <summary>Three checkpoints north of the start (the first one on, as the scene holds it with
    /// the mission's props), the finish line east, the opponent's route given.</summary>
    static MissionContext Mission3(params Vector3[] route)
    {
        Make<ObjectiveArrow>("Arrow");
        // Time of day starts at 0; a win is expected to move it to 1 and a loss to leave it.
        DayNightManager.currentTimeOfDayID = 0;
        var track = new GameObject("RaceTrack").transform;
        // Waypoints go under RaceTrack in route order, keeping their world positions.
        foreach (var p in route) Point("Waypoint", p).SetParent(track, true);
        // Checkpoints sit at z 20, 30 and 40 (i = 2 gives 20 + 20 = 40), and only the first starts
        // active.
        BoxCollider[] cps = Enumerable.Range(0, 3).Select(i => Box("Checkpoint" + i, new Vector3(0, 1, 20 + 10 * i), Vector3.one * 3, i == 0)).ToArray();
        return MissionScene.Build<NewMission_03_Extension>(c =>
        {
            c.dialogue = Lines(3);
            c.PlayerStart.position = new Vector3(0, 1, 10);
            // The opponent starts 3 units short of its first waypoint in z.
            c.OpponentStart.position = route[0] + new Vector3(0, 0, -3);
            c.EnableThese = new[] { cps[0].gameObject };
        }, x =>
        {
            x.RaceTrack = track;
            x.InitialWaypoint = cps[0].transform;
            x.Checkpoints = cps;
            (x.direction, x.timeBetweenCheckpoints, x.checkpointsRequired) = (true, 15f, 3);
            // The finish at (30, 1, 40) is expected to light up only after the last checkpoint.
            x.FinishLine = Box("Finish", new Vector3(30, 1, 40), Vector3.one * 4, active: false);
        });
    }

    static NewMission_03_Extension Ext3(MissionContext ctx) => (NewMission_03_Extension)ctx.missionExtension;

    /// <summary>
    /// At x 300 the opponent never passes through a checkpoint at x 0 or the finish at x 30, so it
    /// cannot decide the race.
    /// </summary>
    static Vector3[] FarRoute => new[] { new Vector3(300, 1, 0), new Vector3(300, 1, 900) };

    /// <summary>Started, intro read, countdown over: the race is on.</summary>
    static void RaceOn(MissionContext ctx)
    {
        Assert.True(MissionScene.Start(ctx));
        Talk();
        // The dog is held until the countdown ends, with up to 5 seconds allowed.
        Assert.True(Engine.RunUntil(() => ctx.Player.canMove, 5f));
        Engine.Frame();
    }

    [Fact]
    public void J48_AllCheckpointsInTimeThenTheFinishWinsBringsNightAndTheUnlockFreesGus()
    {
        MissionContext ctx = Mission3(FarRoute);
        Hud();
        // A copy, so the unlock does not change the defaults; the original array is put back at
        // the end.
        GMRewrite.unlockedCharacters = (bool[])GMRewrite.defaultUnlockedCharacters.Clone();
        // Hooks the Gus unlock to completion, so index 3 is set only by a win.
        ctx.OnMissionCompleted.AddListener(Ext3(ctx).UnlockGus);
        DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Day"));
        RaceOn(ctx);
        Assert.Same(Ext3(ctx).Checkpoints[0].transform, ObjectiveArrow.instance.target);
        Assert.IsType<AI_PatrolMovement>(ctx.Opponent.movement);

        // Each lap waits 2 seconds, well inside the 15-second limit, then touches checkpoint i.
        // The check is on the next checkpoint: for i = 0, checkpoint 1 must be lit. For i = 2,
        // Math.Min(3, 2) = 2, so the last checkpoint must be off once touched.
        for (int i = 0; i < 3; i++)
        {
            Engine.Run(2f);
            Go(new Vector3(0, 1, 20 + 10 * i));
            Engine.Frame();
            Assert.Equal(i < 2, Ext3(ctx).Checkpoints[Math.Min(i + 1, 2)].gameObject.activeSelf);
        }
        Assert.True(Ext3(ctx).FinishLine.gameObject.activeSelf);
        Assert.Same(Ext3(ctx).FinishLine.transform, ObjectiveArrow.instance.target);

        Go(new Vector3(30, 1, 40));
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal(("WIN", true), (CenterText, ctx.MissionCompleted));
        // The win moves time of day to 1 and clears the arrow target.
        Assert.Equal(1, DayNightManager.currentTimeOfDayID);
        Assert.True(GMRewrite.unlockedCharacters[3]);
        Assert.Null(ObjectiveArrow.instance.target);
        Assert.IsNotType<AI_PatrolMovement>(ctx.Opponent.movement);
        GMRewrite.unlockedCharacters = GMRewrite.defaultUnlockedCharacters;
        NoErrors();
    }

    [Theory]
    [InlineData("late")]       // the first checkpoint's time runs out: two of three is not enough
    [InlineData("opponent")]   // the opponent runs the checkpoints and the finish first
    public void J48_TooFewCheckpointsOrTheOpponentFirstLoses(string how)
    {
        // This route goes through all three checkpoints and the finish, then away along z.
        MissionContext ctx = how == "opponent"
            ? Mission3(new Vector3(0, 1, 20), new Vector3(0, 1, 30), new Vector3(0, 1, 40), new Vector3(30, 1, 40), new Vector3(30, 1, 300))
            : Mission3(FarRoute);
        Hud();
        RaceOn(ctx);
        if (how == "late")
        {
            // 15.2 seconds is past the 15-second limit, so the first checkpoint goes out
            // untouched.
            Engine.Run(15.2f);
            Assert.False(Ext3(ctx).Checkpoints[0].gameObject.activeSelf);
            // The last two checkpoints still open the finish, but two of three required gives a
            // loss.
            Go(new Vector3(0, 1, 30));
            Go(new Vector3(0, 1, 40));
            Assert.True(Ext3(ctx).FinishLine.gameObject.activeSelf);
            Go(new Vector3(30, 1, 40));
        }
        else
        {
            // Holding the dog lets the opponent reach the finish first, within 20 seconds.
            ctx.Player.canMove = false;   // the dog stays at the start
            Assert.True(Engine.RunUntil(() => Ext3(ctx).FinishLine.gameObject.activeSelf, 20f));
        }
        Assert.True(BackInFreeRoam(ctx));
        // Both ways of losing add one failure and leave time of day at 0.
        Assert.Equal(("LOSE", false, 1), (CenterText, ctx.MissionCompleted, ctx.FailureCount));
        Assert.Equal(0, DayNightManager.currentTimeOfDayID);
        NoErrors();
    }

    [Fact]
    public void J48_AQuitTurnsTheLitCheckpointOffSoTheRetryStartsAtTheFirst()
    {
        // A first try is quit with the last checkpoint lit; the retry lights only the first.
        MissionContext ctx = Mission3(FarRoute);
        Hud();
        RaceOn(ctx);
        Go(new Vector3(0, 1, 20));
        // The dog quits with the last checkpoint lit.
        Go(new Vector3(0, 1, 30));
        ctx.ExitToFreeroam();
        Assert.True(BackInFreeRoam(ctx));
        Engine.Run(1.5f);
        Go(new Vector3(0, 1, -40));
        RaceOn(ctx);
        // The retry lights only the first checkpoint.
        Assert.Equal(new[] { true, false, false }, Ext3(ctx).Checkpoints.Select(c => c.gameObject.activeSelf));

        // Touching an unlit checkpoint does not count, so the finish stays shut.
        Go(new Vector3(0, 1, 40));       // the last one, unlit, opens nothing
        Engine.Frame();
        Assert.False(Ext3(ctx).FinishLine.gameObject.activeSelf);
        NoErrors();
    }

    // ---- J49 mission 4: the smoky warehouse ----

    static MissionContext Mission4(out Mission04Extension ext)
    {
        // Set inside the extension callback, so the extension can be handed out after Build
        // returns.
        Mission04Extension e = null;
        var ctx = MissionScene.Build<Mission04Extension>(c =>
        {
            c.dialogue = Lines(3);
            c.PlayerStart.position = new Vector3(0, 1, 10);
        }, x =>
        {
            x.FreshAirZones = new GameObject("FreshAir").transform;
            // The fresh-air zone is a box at z 30 under FreshAirZones.
            Box("Window", new Vector3(0, 1, 30), Vector3.one * 4, parent: x.FreshAirZones);
            // The fire kill zone and the door finish sit 30 units west and east of the start.
            x.KillZone = Box("Fire", new Vector3(-30, 1, 10), Vector3.one * 4);
            x.FinishLine = Box("Door", new Vector3(30, 1, 10), Vector3.one * 4);
            x.WinExit = Point("WinExit", new Vector3(50, 1, 0));
            x.LoseExit = Point("LoseExit", new Vector3(-50, 1, 0));
            var catwalk = new GameObject("Catwalk");
            catwalk.transform.position = new Vector3(0, 8, 20);
            catwalk.AddComponent<AudioSource>();
            // A kinematic rigidbody with sound at height 8; the J49 theory drops it and expects it
            // reset on a retry.
            x.Catwalks = new[] { catwalk.AddComponent<Rigidbody>() };
            x.Catwalks[0].isKinematic = true;
            // One active and one inactive object; after the mission the first should be on again
            // and the second still off.
            var lamp = new GameObject("StreetLamps");
            var off = new GameObject("OffAnyway");
            off.SetActive(false);
            x.RestoreAfter = new[] { lamp, off };
            e = x;
        });
        ext = e;
        // Fog, clip planes and stamina get known values before the start, so the test can see the
        // mission change them and then restore them.
        GMRewrite.tutorialHealthLost = true;
        Make<DeathTracker>("DeathTracker");
        RenderSettings.fogColor = Color.white;
        RenderSettings.fogDensity = 0.001f;
        CameraRewrite.instance.GetCamera.nearClipPlane = 0.3f;
        CameraRewrite.instance.GetCamera.farClipPlane = 1000f;
        GMRewrite.currentCharacter.Health.ResetStats();
        GMRewrite.currentCharacter.Stamina.currentValue = 50;
        return ctx;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void J49_TheWinOrLoseExitPlacesTheDogAndGivesBackFogControlAndStats(bool win)
    {
        MissionContext ctx = Mission4(out Mission04Extension ext);
        Hud();
        Assert.True(MissionScene.Start(ctx));
        // The start switches to control method 3, refills stamina from 50 to 100, and sets fog
        // 0.025, far plane 750 and near plane 0.1.
        Assert.Equal((3, 100f), (GMRewrite._controlMethod, ctx.Player.Stamina.currentValue));
        Assert.Equal((0.025f, 750f, 0.1f), (RenderSettings.fogDensity, CameraRewrite.instance.GetCamera.farClipPlane, CameraRewrite.instance.GetCamera.nearClipPlane));
        Assert.False(ext.RestoreAfter[0].activeSelf);
        Talk();
        ext.Catwalks[0].isKinematic = false;   // it gives way and falls
        Engine.Run(0.5f);
        // Once non-kinematic, the catwalk falls below y 7 within half a second.
        Assert.True(ext.Catwalks[0].transform.position.y < 7f);
        // The door at x 30 wins and the fire at x -30 loses.
        Go(win ? new Vector3(30, 1, 10) : new Vector3(-30, 1, 10));
        Assert.True(BackInFreeRoam(ctx));

        // A win adds no failure and a loss adds one.
        Assert.Equal((win ? "WIN" : "LOSE", win, win ? 0 : 1), (CenterText, ctx.MissionCompleted, ctx.FailureCount));
        Assert.Equal((win ? ext.WinExit : ext.LoseExit).position, ctx.Player.transform.position);
        // Fog, clip planes, control method and stamina all go back to their pre-mission values,
        // whichever way the mission ended.
        Assert.Equal((Color.white, 0.001f), (RenderSettings.fogColor, RenderSettings.fogDensity));
        Assert.Equal((0.3f, 1000f), (CameraRewrite.instance.GetCamera.nearClipPlane, CameraRewrite.instance.GetCamera.farClipPlane));
        Assert.Equal((0, 50f), (GMRewrite._controlMethod, ctx.Player.Stamina.currentValue));
        Assert.Equal((true, false), (ext.RestoreAfter[0].activeSelf, ext.RestoreAfter[1].activeSelf));
        Assert.False(InputController.instance.HealthDamage.activeSelf);

        Engine.Run(1.5f);
        Go(new Vector3(0, 1, -40));
        // A second start puts the catwalk back at (0, 8, 20) and kinematic.
        Assert.True(MissionScene.Start(ctx));
        Assert.Equal(new Vector3(0, 8, 20), ext.Catwalks[0].transform.position);
        Assert.True(ext.Catwalks[0].isKinematic);
        NoErrors();
    }

    [Fact]
    public void J49_SmokeDrainsStaminaThenHealthToDeathFreshAirRefills()
    {
        MissionContext ctx = Mission4(out Mission04Extension ext);
        Hud();
        Assert.True(MissionScene.Start(ctx));
        Talk();
        Engine.Run(1f);
        // One second of smoke drains stamina from 100 to about 94, checked to whole units.
        Assert.Equal(94f, ctx.Player.Stamina.currentValue, 0);
        // The window's fresh air refills stamina to 100 within 0.2 seconds.
        Go(new Vector3(0, 1, 30));
        Engine.Run(0.2f);
        Assert.Equal(100f, ctx.Player.Stamina.currentValue);

        Go(new Vector3(0, 1, 10));
        // At about 6 a second, stamina from 100 empties in about 17 seconds, inside the 18
        // allowed.
        Assert.True(Engine.RunUntil(() => ctx.Player.Stamina.currentValue <= 0, 18f));
        float health = ctx.Player.Health.currentValue;
        // With stamina empty, the damage display shows but no health is lost after 0.96 seconds;
        // after 1.98 seconds one point is gone.
        Engine.Run(0.96f);
        Assert.True(InputController.instance.HealthDamage.activeSelf);
        Assert.Equal(health, ctx.Player.Health.currentValue);
        Engine.Run(1.02f);
        Assert.Equal(health - 1, ctx.Player.Health.currentValue);

        // At about one point a second, death takes about "health" seconds; the 8 extra seconds are
        // a margin.
        Assert.True(Engine.RunUntil(() => ctx.state is OutsideMissionState, health + 8f));
        Assert.Equal((false, 1), (ctx.MissionCompleted, ctx.FailureCount));
        // Dying counts as a failure and restores the fog density.
        Assert.Equal(0.001f, RenderSettings.fogDensity);
        NoErrors();
    }
}
