/*
 * Tests the race, graffiti chase and purse snatch side missions, each on a scene that Scene builds
 * fresh: it resets the Play Games record, configures the context and the extension, attaches the
 * HUD parts and runs one frame. Tests steer the dog only through the joystick (Stick, RunTo) and
 * the catch button (Tackle), then advance simulated time with Engine. They read results from the
 * center text, the context's counters, the reported achievements and the debug log. Random-path
 * tests must seed UnityEngine.Random before MissionScene.Start, because the path is drawn when the
 * mission starts.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Side missions (J55-J57) in the scene of MissionTests, with the HUD parts they read:
/// race timer and placement, the catch button wired to InputController.Catch, the objective arrow,
/// a signed-in SocialWrapper. The dog runs by the joystick and tackles by the catch button.</summary>
public class SideMissionTests : World
{
    /// <summary>
    /// Builds a RACE mission with 30 seconds; setup runs after these defaults, so a test can
    /// override MissionTime or set Opponent to null. The opponent's audio source and hand socket
    /// are added before setup, while it still exists.
    /// </summary>
    static MissionContext Scene<T>(Action<MissionContext> setup, Action<T> ext) where T : MissionExtension
    {
        // Granted reads PlayGamesPlatform.reported, so the platform is reset before anything in
        // the new scene can report.
        PlayGamesPlatform.Reset();
        MissionContext ctx = MissionScene.Build<T>(c =>
        {
            c.missionType = MissionType.RACE;
            c.MissionTime = 30;
            c.Opponent.gameObject.AddComponent<AudioSource>();
            c.Opponent.HandSocket = Point("ThiefHand", Vector3.zero, c.Opponent.transform);
            setup?.Invoke(c);
        }, ext);
        // These HUD fields are filled after Build but before the first frame, so the mission's
        // first update already finds them.
        InputController hud = InputController.instance;
        hud.RaceTimer = new GameObject("RaceTimer").AddComponent<Text>();
        hud.RacePlacement = new GameObject("RacePlacement").AddComponent<Text>();
        // Tackle presses CatchButton through MissionScene.Press, and only this listener routes
        // that press to InputController.Catch.
        hud.CatchButton.onClick.AddListener(hud.Catch);
        ((RectTransform)hud.Joystick.transform.parent).sizeDelta = new Vector2(200, 200);
        Make<ObjectiveArrow>("Arrow");
        Dog.HandSocket = Point("DogMouth", Vector3.zero, Dog.transform);
        // Reading the instance is enough to create the SocialWrapper singleton before the mission
        // runs.
        _ = SocialWrapper.instance;
        // One frame lets the components added above start before any test calls
        // MissionScene.Start.
        Engine.Frame();
        return ctx;
    }

    static PlayerController Dog => (PlayerController)GMRewrite.currentCharacter;
    static InputController Hud => InputController.instance;

    /// <summary>
    /// SetParent keeps the world position, so at is always a world coordinate, whether or not a
    /// parent is given.
    /// </summary>
    static Transform Point(string name, Vector3 at, Transform parent = null)
    {
        var t = new GameObject(name).transform;
        t.position = at;
        if (parent) t.SetParent(parent, true);
        return t;
    }

    /// <summary>A track: a parent whose children are its waypoints, in order.</summary>
    static Transform Track(string name, params Vector3[] points)
    {
        Transform track = new GameObject(name).transform;
        // Children are added in index order and named name0, name1 and so on, so child order is
        // waypoint order.
        for (int i = 0; i < points.Length; i++) Point(name + i, points[i], track);
        return track;
    }

    /// <summary>
    /// A trigger 40 wide on x, 4 high and 2 deep on z. Placed at z 50, it spans z 49 to 51, which
    /// is why the winning dog is expected between 48 and 51.
    /// </summary>
    static Transform Line(string name, Vector3 at)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(40, 4, 2);
        box.transform.position = at;
        return box.transform;
    }

    /// <summary>A finger holds the joystick pushed by (x, y); (0, 0) lets go.</summary>
    static void Stick(float x, float y)
    {
        // Each call releases first, so every push is a fresh press; (0, 0) stops after the release
        // and leaves the stick idle.
        Joystick stick = Hud.Joystick;
        stick.OnPointerUp(new PointerEventData(null));
        if (x == 0 && y == 0) return;
        // The press lands at the origin and the drag goes to (x, y), so the push is exactly (x,
        // y).
        stick.OnPointerDown(new PointerEventData(null) { position = Vector2.zero });
        stick.OnDrag(new PointerEventData(null) { position = new Vector2(x, y) });
    }

    /// <summary>
    /// Waits up to 12 seconds of simulated time for the mission to end; it returns false on
    /// timeout, and the caller asserts on that.
    /// </summary>
    static bool Over(MissionContext ctx) => Engine.RunUntil(() => ctx.state is OutsideMissionState, 12f);
    static string Center => CenterScreenText.instance.GetComponent<Text>().text;
    static string[] Granted => PlayGamesPlatform.reported.Select(r => r.Key).ToArray();
    /// <summary>
    /// Fails if any logged line starts with Error or Exception, for the whole scene and not only
    /// the last mission.
    /// </summary>
    static void NoErrors() => Assert.DoesNotContain(Debug.logged, l => l.StartsWith("Error") || l.StartsWith("Exception"));

    // ---------------------------------------------------------------- J55 drag races

    static NPCController Racer(string name, float speed) => Make<NPCController>(name, n =>
    {
        n.gameObject.AddComponent<Animator>();
        n.gameObject.AddComponent<AudioSource>();
        // Speed is set after the components are added; a speed of 0 gives a racer that stands
        // still.
        n.Speed.baseValue = speed;
    });

    static MissionContext DragRace(float opponentSpeed, bool opponent = true, float time = 30)
    {
        // The opponent is dropped inside setup, after Scene has already fitted it with its audio
        // source and hand socket.
        MissionContext ctx = Scene<DragRaceExtension>(c => { c.MissionTime = time; if (!opponent) c.Opponent = null; }, d =>
        {
            (d.direction, d.deadzone) = (true, 10);   // as the scene sets them
            // The track runs along x 12 from z 30 to z 70. The finish at z 50 lies between its
            // waypoints, and its 40-wide box, spanning x -10 to 30, covers x 12.
            d.RaceTrack = Track("Track", new Vector3(12, 1, 30), new Vector3(12, 1, 70));
            d.FinishLine = Line("Finish", new Vector3(10, 1, 50));
        });
        // Set after the build, so this speed replaces whatever the scene gave the opponent.
        if (opponent) ctx.Opponent.Speed.baseValue = opponentSpeed;
        return ctx;
    }

    [Fact]
    public void J55_DragRaceWonByReachingTheFinishFirst()
    {
        MissionContext ctx = DragRace(8);
        Assert.True(MissionScene.Start(ctx));
        Stick(0, 100);
        Engine.Run(2f);
        // After 2 seconds the dog still sits exactly on PlayerStart, though the stick is pushed.
        Assert.Equal(ctx.PlayerStart.position, Dog.transform.position);   // held by the countdown
        Assert.True(Engine.RunUntil(() => ctx.state is ResultsMissionState, 5f));
        Assert.InRange(Dog.transform.position.z, 48f, 51f);
        // At speed 8 the opponent is still short of z 40 when the dog crosses z 50.
        Assert.True(ctx.Opponent.transform.position.z < 40f);
        Assert.True(Over(ctx));
        Assert.Equal(("WIN", true, 1), (Center, ctx.Win, ctx.CompletionCount));
        Assert.Equal(new[] { "ACHIEVEMENT_RACE_WIN_ID" }, Granted);
        // Once the race is over, the opponent switches to wandering.
        Assert.IsType<AI_WanderMovement>(ctx.Opponent.movement);
        NoErrors();
    }

    [Fact]
    public void J55_DragRaceLostWhenTheOpponentFinishesFirst()
    {
        MissionContext ctx = DragRace(40);
        Assert.True(MissionScene.Start(ctx));
        Stick(0, 60);   // a walk: the opponent runs past
        Assert.True(Engine.RunUntil(() => ctx.state is ResultsMissionState, 10f));
        // The fast opponent stops within 3 of the finish at z 50.
        Assert.InRange(ctx.Opponent.transform.position.z, 47f, 53f);
        Assert.True(Over(ctx));
        Assert.Equal(("LOSE", false, 1), (Center, ctx.Win, ctx.FailureCount));
        Assert.Empty(Granted);
        NoErrors();
    }

    /// <summary>Alone against the clock: standing loses when the time runs out; the next try has
    /// the full time again and a run to the line wins it.</summary>
    [Fact]
    public void J55_SoloRaceLostOnTimeOutAndTheNextTryHasTheFullTime()
    {
        // With only 9 seconds and nobody racing, standing still can only end in a loss on time.
        MissionContext ctx = DragRace(0, opponent: false, time: 9);
        Assert.True(MissionScene.Start(ctx));
        Engine.Run(7f);
        Assert.IsType<InProgressState>(ctx.state);
        Assert.True(Over(ctx));
        Assert.Equal(("LOSE", 1), (Center, ctx.FailureCount));

        // A second of free roam, then a restart on the same context; the run to the line wins
        // within Over's 12 seconds, which needs the full 9 seconds again.
        Engine.Run(1f);
        Assert.True(MissionScene.Start(ctx));
        Stick(0, 100);
        Assert.True(Over(ctx));
        Assert.Equal(("WIN", 1), (Center, ctx.CompletionCount));
        NoErrors();
    }

    static MissionContext MultiRace(float opponentSpeed, float time = 30)
    {
        // Both racers are made before the scene, and the context's single Opponent is cleared, so
        // only the extension's list races.
        NPCController[] racers = { Racer("Racer1", opponentSpeed), Racer("Racer2", opponentSpeed) };
        return Scene<DragRaceMultiOpponent>(c => { c.MissionTime = time; c.Opponent = null; }, d =>
        {
            (d.direction, d.deadzone) = (true, 10);   // as the scene sets them
            d.RaceTrack = Track("Track", new Vector3(12, 1, 30), new Vector3(12, 1, 70));
            d.FinishLine = Line("Finish", new Vector3(10, 1, 50));
            d.Opponents = racers.Select((r, i) => new DragRaceMultiOpponent.MultiOpponent
            {
                opponent = r, horizontalOffset = 2 * i,
                start = Point("RacerStart" + i, new Vector3(14 + 2 * i, 1, 10)),
                end = Point("RacerEnd" + i, new Vector3(-14 - 2 * i, 1, -10)),
            }).ToArray();
        });
    }

    [Fact]
    public void J55_MultiOpponentRaceShowsTheTimeLeftAndIsWonAheadOfAll()
    {
        MissionContext ctx = MultiRace(8);
        var race = (DragRaceMultiOpponent)ctx.missionExtension;
        Assert.True(MissionScene.Start(ctx));
        // Before the run, the timer shows the full 30 seconds as m:ss.ff.
        Assert.Equal("0:30.00", Hud.RaceTimer.text);
        Assert.Equal(new Vector3(16, 1, 10), race.Opponents[1].opponent.transform.position);
        Stick(0, 100);
        Assert.True(Engine.RunUntil(() => Dog.canMove, 5f));
        Engine.Run(1f);
        // Substring(2) drops the leading "0:"; after one second of running, the rest should read
        // close to 29.
        Assert.InRange(float.Parse(Hud.RaceTimer.text.Substring(2)), 28.5f, 29.5f);
        Assert.True(Engine.RunUntil(() => ctx.state is ResultsMissionState, 5f));
        // Each racer has left z 10 but is still behind z 40 when the dog finishes at z 50.
        Assert.True(race.Opponents.All(o => o.opponent.transform.position.z is > 12f and < 40f));
        Assert.True(Over(ctx));
        // The timer text is cleared once the mission ends.
        Assert.Equal(("WIN", 1, ""), (Center, ctx.CompletionCount, Hud.RaceTimer.text));
        Assert.Equal(new[] { "ACHIEVEMENT_RACE_WIN_ID" }, Granted);
        // After the race, racer 1 has moved to within 10 of its end point and wanders from there.
        Assert.InRange(Vector3.Distance(race.Opponents[1].end.position, race.Opponents[1].opponent.transform.position), 0f, 10f);
        Assert.IsType<AI_WanderMovement>(race.Opponents[1].opponent.movement);
        NoErrors();
    }

    [Theory]
    [InlineData(40, 30)]   // an opponent reaches the line first
    [InlineData(0, 3)]     // nobody does before the time runs out
    public void J55_MultiOpponentRaceLostToAnOpponentOrTheClock(float opponentSpeed, float time)
    {
        MissionContext ctx = MultiRace(opponentSpeed, time);
        Assert.True(MissionScene.Start(ctx));
        // The stick is pushed only once the countdown frees the dog, so the 60 push walks from the
        // start.
        Assert.True(Engine.RunUntil(() => Dog.canMove, 5f));
        Stick(0, 60);
        Assert.True(Over(ctx));
        Assert.Equal(("LOSE", 1, 0), (Center, ctx.FailureCount, ctx.CompletionCount));
        NoErrors();
    }

    [Fact]
    public void J55_MultiOpponentRaceHasItsFinishLineAgainOnTheNextTry()
    {
        MissionContext ctx = MultiRace(8);
        // The same context runs twice. CompletionCount goes 1 then 2, so the finish line has to
        // work again on the second try.
        for (int round = 1; round <= 2; round++)
        {
            Assert.True(MissionScene.Start(ctx));
            Stick(0, 100);
            Assert.True(Over(ctx));
            Assert.Equal(("WIN", round), (Center, ctx.CompletionCount));
            Engine.Run(1f);
        }
    }

    /// <summary>Two paths, each with its own track, finish line and props; the draw of the seeded
    /// Random picks one (seed 24917099 draws a Random.value of exactly 1).</summary>
    static RacePaths[] Paths(int count = 2) => Enumerable.Range(0, count).Select(i =>
    {
        // The props begin inactive; a path's props show only while the mission runs on that path.
        var props = new GameObject("PathProps" + i);
        props.SetActive(false);
        return new RacePaths
        {
            raceTrack = Track("Track" + i, new Vector3(12 - 24 * i, 1, 30), new Vector3(12 - 24 * i, 1, 70)),
            finishLine = Line("Finish" + i, new Vector3(10, 1, 30 + 30 * i)),
            EnableThese = new[] { props },
        };
    }).ToArray();

    /// <summary>Two tries, each quit from the pause menu, seeded to pick path 0 and then path 1:
    /// each try shows the props of its own path only.</summary>
    static void TwoTries(MissionContext ctx, RacePaths[] paths)
    {
        // Seeds 1 and 0, in that order, pick path 0 and then path 1.
        foreach (int seed in new[] { 1, 0 })
        {
            UnityEngine.Random.InitState(seed);
            Assert.True(MissionScene.Start(ctx));
            // Exactly the picked path's props are active, so those from the first try must be off
            // again by the second.
            Assert.Equal(new[] { seed == 1, seed == 0 }, paths.Select(p => p.EnableThese[0].activeSelf));
            // Quitting from the pause menu still ends the mission, and Over checks that.
            ctx.ExitToFreeroam();
            Assert.True(Over(ctx));
            Engine.Run(1f);
        }
    }

    [Theory]
    [InlineData(1, 0)]
    [InlineData(0, 1)]
    [InlineData(24917099, 1)]
    public void J55_RandomPathRaceRunsOnTheOnePathItPicks(int seed, int picked)
    {
        RacePaths[] paths = Paths();
        // No setup, so the defaults apply: a RACE with 30 seconds and the built opponent, slowed
        // to 8 below.
        MissionContext ctx = Scene<DragRaceRandomPath>(null, d => { (d.direction, d.deadzone, d.racePaths) = (true, 10, paths); });
        ctx.Opponent.Speed.baseValue = 8;
        UnityEngine.Random.InitState(seed);
        Assert.True(MissionScene.Start(ctx));
        Assert.Equal(new[] { picked == 0, picked == 1 }, paths.Select(p => p.EnableThese[0].activeSelf));
        Stick(0, 100);
        Assert.True(Engine.RunUntil(() => ctx.state is ResultsMissionState, 10f));
        // The finish of path i sits at z 30+30i, so the dog stops near z 30 for path 0 and near z
        // 60 for path 1.
        Assert.InRange(Dog.transform.position.z, 28f + 30 * picked, 31f + 30 * picked);
        Assert.True(Over(ctx));
        // Winning turns the picked path's props back off.
        Assert.Equal(("WIN", false), (Center, paths[picked].EnableThese[0].activeSelf));
        NoErrors();
    }

    // ---------------------------------------------------------------- J56 graffiti chases

    static MissionContext Graffiti(float taggerSpeed, float time = 30)
    {
        // The tagger starts at (12, 1, 20), and its track runs straight on from z 40 to z 300.
        MissionContext ctx = Scene<GraffitiExtension>(c => { c.MissionTime = time; c.OpponentStart.position = new Vector3(12, 1, 20); }, g =>
        {
            (g.opponentDeadZone, g.minimumDistance) = (1, 10);
            g.RaceTrack = Track("TagTrack", new Vector3(12, 1, 40), new Vector3(12, 1, 300));
        });
        ctx.Opponent.Speed.baseValue = taggerSpeed;
        return ctx;
    }

    /// <summary>Runs at the tagger until the catch button shows in place of jump, then presses it.</summary>
    static void Tackle(float runFor = 8f)
    {
        // The catch button takes the jump button's place; the stick is released before the press,
        // so the press alone does the tackle.
        Assert.True(Engine.RunUntil(() => Hud.CatchButton.gameObject.activeSelf, runFor));
        Assert.False(Hud.JumpButton.gameObject.activeSelf);
        Stick(0, 0);
        MissionScene.Press(Hud.CatchButton);
        Engine.Frame();
        Assert.False(Dog.canMove);   // the takedown holds the dog
    }

    [Fact]
    public void J56_GraffitiChaseWonByTacklingTheTagger()
    {
        MissionContext ctx = Graffiti(6);
        Assert.True(MissionScene.Start(ctx));
        Assert.True(Engine.RunUntil(() => Dog.canMove, 5f));
        // By the time the countdown frees the dog, the tagger has left z 20 and passed z 25.
        Assert.True(ctx.Opponent.transform.position.z > 25f);   // it ran off its tag
        Assert.True(Hud.JumpButton.gameObject.activeSelf && !Hud.CatchButton.gameObject.activeSelf);
        // The timer has already dropped below 30 seconds, so it reads 0:2 followed by more digits.
        Assert.StartsWith("0:2", Hud.RaceTimer.text);
        Stick(0, 100);
        Tackle();
        Assert.True(Engine.RunUntil(() => ctx.state is ResultsMissionState, 4f));
        Assert.True(Over(ctx));
        Assert.Equal(("WIN", 1, ""), (Center, ctx.CompletionCount, Hud.RaceTimer.text));
        Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_CAUGHT" }, Granted);
        // The Tagging flag is still set on the tagger's animator after the win.
        Assert.True(ctx.Opponent.anim.GetBool("Tagging"));
        NoErrors();
    }

    [Fact]
    public void J56_GraffitiChaseLostWhenTheTimeRunsOut()
    {
        MissionContext ctx = Graffiti(6, time: 8);
        Assert.True(MissionScene.Start(ctx));
        // Five seconds into an 8-second mission, it has not ended yet.
        Engine.Run(5f);
        Assert.IsType<InProgressState>(ctx.state);
        Assert.True(Over(ctx));
        Assert.Equal(("LOSE", 1, 0), (Center, ctx.FailureCount, ctx.CompletionCount));
        Assert.Empty(Granted);
        NoErrors();
    }

    /// <summary>Tagger A flees ahead of the dog; tagger B comes down the street toward it.</summary>
    static MissionContext Taggers(float time = 40)
    {
        NPCController[] taggers = { Racer("TaggerA", 6), Racer("TaggerB", 3) };
        return Scene<GraffitiMultiTagger>(c => { c.MissionTime = time; c.Opponent = null; }, g =>
        {
            (g.opponentDeadZone, g.minimumDistance, g.Opponents) = (1, 10, taggers);
            // Tagger A starts at z 20 and runs its path up from z 40; tagger B starts at z 110 and
            // runs from z 100 toward z -300, back past the dog's side.
            g.OpponentStartEndPositions = new[] { Point("TagA", new Vector3(12, 1, 20)), Point("TagB", new Vector3(8, 1, 110)) };
            g.OpponentPathParents = new[] { Track("PathA", new Vector3(12, 1, 40), new Vector3(12, 1, 300)),
                                            Track("PathB", new Vector3(8, 1, 100), new Vector3(8, 1, -300)) };
        });
    }

    [Fact]
    public void J56_MultiTaggerChaseWonByTacklingEachTagger()
    {
        MissionContext ctx = Taggers();
        var chase = (GraffitiMultiTagger)ctx.missionExtension;
        Assert.True(MissionScene.Start(ctx));
        Assert.True(Engine.RunUntil(() => Dog.canMove, 5f));
        Stick(0, 100);
        Tackle();
        // The takedown holds the dog for under 3 seconds; one more frame lets the mission turn to
        // the remaining tagger.
        Assert.True(Engine.RunUntil(() => Dog.canMove, 3f));
        Engine.Frame();
        Assert.IsType<InProgressState>(ctx.state);
        Assert.Same(chase.Opponents[1], ctx.Opponent);   // the arrow and the tackle turn to the one left
        Tackle(20f);
        Assert.True(Engine.RunUntil(() => ctx.state is ResultsMissionState, 4f));
        Assert.True(Over(ctx));
        Assert.Equal(("WIN", 1), (Center, ctx.CompletionCount));
        Assert.Equal(new[] { "ACHIEVEMENT_TAGGERS_ID" }, Granted);
        // Tagger B ends back at its own start and end point, (8, 1, 110).
        Assert.Equal(new Vector3(8, 1, 110), chase.Opponents[1].transform.position);
        NoErrors();
    }

    [Fact]
    public void J56_MultiTaggerChaseLostWithATaggerStillFree()
    {
        // Twelve seconds are enough for one tackle only, so tagger B is still free when time runs
        // out.
        MissionContext ctx = Taggers(time: 12);
        Assert.True(MissionScene.Start(ctx));
        Assert.True(Engine.RunUntil(() => Dog.canMove, 5f));
        Stick(0, 100);
        Tackle();
        Assert.True(Over(ctx));
        Assert.Equal(("LOSE", 1, 0), (Center, ctx.FailureCount, ctx.CompletionCount));
        Assert.Empty(Granted);
        NoErrors();
    }

    [Theory]
    [InlineData(1, 0)]
    [InlineData(0, 1)]
    public void J56_RandomPathChaseSendsTheTaggerDownThePathItPicks(int seed, int picked)
    {
        RacePaths[] paths = Paths();
        MissionContext ctx = Scene<GraffitiRandomPath>(c => c.OpponentStart.position = new Vector3(12, 1, 20),
            g => (g.opponentDeadZone, g.minimumDistance, g.racePaths) = (1, 10, paths));
        // A slow tagger (speed 3) is still close enough to catch on either path.
        ctx.Opponent.Speed.baseValue = 3;
        UnityEngine.Random.InitState(seed);
        Assert.True(MissionScene.Start(ctx));
        Assert.True(Engine.RunUntil(() => Dog.canMove, 5f));
        Assert.Equal(new[] { picked == 0, picked == 1 }, paths.Select(p => p.EnableThese[0].activeSelf));
        // Path 1's track runs along x -12, so a tagger sent down it is left of x 11 by the time
        // the dog can move.
        Assert.Equal(picked == 1, ctx.Opponent.transform.position.x < 11);   // path 1 runs off to the left
        Stick(0, 100);
        Tackle();
        Assert.True(Over(ctx));
        Assert.Equal("WIN", Center);
        NoErrors();
    }

    [Fact]
    public void J56_RandomPathChaseTurnsItsPropsOffSoTheNextTryShowsOnlyItsOwn()
    {
        RacePaths[] paths = Paths();
        TwoTries(Scene<GraffitiRandomPath>(null, g => (g.opponentDeadZone, g.minimumDistance, g.racePaths) = (1, 10, paths)), paths);
    }

    // ---------------------------------------------------------------- J57 purse snatches

    /// <summary>The victim stands ahead holding the purse; the thief's track leads on up the street.</summary>
    static MissionContext PurseSnatch<T>(float time = 40, Action<T> ext = null) where T : PurseSnatchExtension
    {
        // The victim has speed 0. The purse keeps its local pose in her hand socket, because
        // SetParent is called with false.
        NPCController victim = Racer("Victim", 0);
        victim.HandSocket = Point("VictimHand", Vector3.zero, victim.transform);
        var purse = new GameObject("Purse");
        purse.transform.SetParent(victim.HandSocket, false);
        // The thief is the context's Opponent, running at speed 6; the purse is registered as the
        // StolenItem.
        return Scene<T>(c => { c.MissionTime = time; c.StolenItem = purse; c.Opponent.Speed.baseValue = 6; }, p =>
        {
            (p.minimumDistance, p.Victim) = (10, victim);
            // The victim starts at (14, 1, 25) and ends at (-30, 1, 0); the getaway track runs on
            // from z 60.
            p.VictimStart = Point("VictimStart", new Vector3(14, 1, 25));
            p.VictimEnd = Point("VictimEnd", new Vector3(-30, 1, 0));
            p.RaceTrack = Track("Getaway", new Vector3(14, 1, 60), new Vector3(14, 1, 300));
            ext?.Invoke(p);
        });
    }

    /// <summary>
    /// Whoever holds the purse is found from its parent socket, and the tests compare that socket
    /// with the hand sockets.
    /// </summary>
    static Transform Purse(MissionContext ctx) => ctx.StolenItem.transform.parent;
    static Entity Victim(MissionContext ctx) => ((PurseSnatchExtension)ctx.missionExtension).Victim;

    /// <summary>Steers the dog at a target with the joystick, as a thumb would, until done.</summary>
    static bool RunTo(Transform target, Func<bool> done, float seconds) => Engine.RunUntil(() =>
    {
        // Each frame takes the signed angle from the dog's facing to the target about the up axis.
        // It is clamped to 80 degrees either side, and the push drops to 60 past 30 degrees. A
        // target 45 degrees to the right gives a turn of 45 degrees and a push of 60, so the stick
        // goes to about (42.4, 42.4).
        float angle = Vector3.SignedAngle(Dog.transform.forward, target.position - Dog.transform.position, Vector3.up);
        float turn = Mathf.Clamp(angle, -80, 80) * Mathf.Deg2Rad, push = Mathf.Abs(angle) > 30 ? 60 : 100;   // slows to turn
        Stick(push * Mathf.Sin(turn), push * Mathf.Cos(turn));
        return done();
    }, seconds);

    /// <summary>Past the snatch and the countdown, the dog chases the thief and tackles him.</summary>
    static void CatchThief(MissionContext ctx)
    {
        Assert.True(MissionScene.Start(ctx));
        Assert.True(Engine.RunUntil(() => Dog.canMove, 8f));
        // By the time the dog may move, the snatch is done: the purse hangs in the thief's hand,
        // and the victim shows PurseStolen.
        Assert.Same(ctx.Opponent.HandSocket, Purse(ctx));
        Assert.True(Victim(ctx).anim.GetBool("PurseStolen"));
        Assert.True(RunTo(ctx.Opponent.transform, () => Hud.CatchButton.gameObject.activeSelf, 8f));
        Tackle();
        Assert.True(Engine.RunUntil(() => Dog.canMove, 3f));
        // After the tackle, the purse has moved to the dog's mouth socket.
        Assert.Same(Dog.HandSocket, Purse(ctx));
    }

    [Fact]
    public void J57_PurseSnatchWonByCatchingTheThiefAndBringingThePurseBack()
    {
        MissionContext ctx = PurseSnatch<PurseSnatchExtension>();
        CatchThief(ctx);
        // Once the dog holds the purse, the objective arrow points at the victim.
        Assert.Same(Victim(ctx).transform, ObjectiveArrow.instance.target);
        Assert.True(RunTo(Victim(ctx).transform, () => ctx.state is ResultsMissionState, 12f));
        Assert.True(Over(ctx));
        Assert.Equal(("WIN", 1), (Center, ctx.CompletionCount));
        Assert.Equal(new[] { GPGSIds.achievement_catch_the_purse_snatcher }, Granted);
        // Handing the purse back puts it in the victim's hand and clears PurseStolen.
        Assert.Same(Victim(ctx).HandSocket, Purse(ctx));
        Assert.False(Victim(ctx).anim.GetBool("PurseStolen"));
        NoErrors();
    }

    [Fact]
    public void J57_PurseSnatchWithoutAVictimIsWonByCatchingTheThief()
    {
        // With no victim to return to, the tackle alone wins.
        MissionContext ctx = PurseSnatch<PurseSnatchExtension>(ext: p => p.Victim = null);
        Assert.True(MissionScene.Start(ctx));
        Assert.True(Engine.RunUntil(() => Dog.canMove, 8f));
        Assert.Same(ctx.Opponent.HandSocket, Purse(ctx));
        Assert.True(RunTo(ctx.Opponent.transform, () => Hud.CatchButton.gameObject.activeSelf, 8f));
        Tackle();
        Assert.True(Over(ctx));
        Assert.Equal(("WIN", 1), (Center, ctx.CompletionCount));
        NoErrors();
    }

    [Theory]
    [InlineData(false, 6)]   // the thief gets away
    [InlineData(true, 12)]   // caught, but the purse never gets back to her
    public void J57_PurseSnatchLostWhenTheTimeRunsOutAndThePurseGoesBack(bool caught, float time)
    {
        // Six seconds leave no time to catch the thief, while 12 seconds allow the catch but not
        // the walk back.
        MissionContext ctx = PurseSnatch<PurseSnatchExtension>(time);
        if (caught) CatchThief(ctx);
        else Assert.True(MissionScene.Start(ctx));
        // The dog stands still until time runs out.
        Stick(0, 0);
        Assert.True(Over(ctx));
        Assert.Equal(("LOSE", 1, 0), (Center, ctx.FailureCount, ctx.CompletionCount));
        Assert.Empty(Granted);
        // On a loss, the purse returns to the victim's hand, and the victim walks off to within 10
        // of VictimEnd at (-30, 1, 0).
        Assert.Same(Victim(ctx).HandSocket, Purse(ctx));
        Assert.InRange(Vector3.Distance(Victim(ctx).transform.position, new Vector3(-30, 1, 0)), 0f, 10f);
        NoErrors();
    }

    [Theory]
    [InlineData(1, 0)]
    [InlineData(0, 1)]
    public void J57_RandomPathSnatchSendsTheThiefDownThePathItPicks(int seed, int picked)
    {
        RacePaths[] paths = Paths();
        MissionContext ctx = PurseSnatch<PurseSnatchRandomPath>(ext: p => p.racePaths = paths);
        UnityEngine.Random.InitState(seed);
        CatchThief(ctx);
        Assert.Equal(new[] { picked == 0, picked == 1 }, paths.Select(p => p.EnableThese[0].activeSelf));
        // The thief patrols the first waypoint of path 1's track only when path 1 was picked.
        Assert.Equal(picked == 1, ((AI_PatrolMovement)ctx.Opponent.movement).waypoints.Contains(paths[1].raceTrack.GetChild(0)));
        Assert.True(RunTo(Victim(ctx).transform, () => ctx.state is ResultsMissionState, 12f));
        Assert.True(Over(ctx));
        Assert.Equal("WIN", Center);
        NoErrors();
    }

    [Fact]
    public void J57_RandomPathSnatchTurnsItsPropsOffSoTheNextTryShowsOnlyItsOwn()
    {
        RacePaths[] paths = Paths();
        // The same two-try check of the props, on a purse snatch quit from the pause menu each
        // time.
        TwoTries(PurseSnatch<PurseSnatchRandomPath>(ext: p => p.racePaths = paths), paths);
    }
}
