/*
 * Plays story missions 1 to 2-3 end to end in a built MissionScene. Each mission builder fills a
 * MissionContext and its extension with paths, trigger zones and NPCs. A start helper then
 * triggers the mission and reads through its opening dialogue. The tests steer the dog with the
 * joystick, teleports or input-button calls while Engine advances simulated time. Results are read
 * back from the context's Win, state, completion and failure counts, the score, and the objects
 * and animator flags the extension switches. Several tests lose or quit and then start again,
 * checking that the extension puts NPCs, triggers and flags back for the retry.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Story missions 1 to 2-3 (J42-J45), each built in the MissionScene and played from its trigger.</summary>
public class StoryMissionTests1 : World
{
    /// <summary>A mission's comic script of n lines; a new section begins at each of starts.</summary>
    static ComicLine[] Script(int n, params int[] starts) => Enumerable.Range(0, n).Select(i => new ComicLine
    { line = "line " + i, speaker = ComicLine.character.PUMP, speakerOnLeft = i % 2 == 0, newStart = starts.Contains(i) }).ToArray();

    /// <summary>Taps Next until the dialogue shown closes.</summary>
    static void Talk()
    {
        // Next is tapped at most 40 times, so a dialogue that never closes fails the assert below
        // instead of looping forever.
        for (int i = 0; i < 40 && DialogueComic.instance.buttonContainer.activeSelf; i++) DialogueComic.instance.Next();
        Assert.False(DialogueComic.instance.buttonContainer.activeSelf);
    }

    /// <summary>
    /// A comic counts as open while its button container is active; the tests use this to wait for
    /// comics and to skip them.
    /// </summary>
    static bool Talking => DialogueComic.instance.buttonContainer.activeSelf;

    static BoxCollider Zone(string name, Vector3 at, Vector3 size)
    {
        // Every finish line and lure spot in these tests is one of these trigger boxes, sized in
        // world units and centred on the given point.
        var b = new GameObject(name).AddComponent<BoxCollider>();
        b.isTrigger = true;
        b.size = size;
        b.transform.position = at;
        return b;
    }

    static Transform Path(string name, params Vector3[] points)
    {
        // The points become children in the order given, so GetChild(0) is the first point; single
        // spawn spots are one-point paths read with GetChild(0).
        var parent = new GameObject(name).transform;
        foreach (Vector3 p in points)
        {
            var t = new GameObject(name + "Point").transform;
            t.position = p;
            t.SetParent(parent);
        }
        return parent;
    }

    /// <summary>
    /// Gives the NPC an Animator, an AudioSource and a hand socket parented under it, and starts it
    /// idle at the given spot. Setup runs last, so it can add to these defaults or replace them.
    /// </summary>
    static T Npc<T>(string name, Vector3 at, Action<T> setup = null) where T : Entity => Make<T>(name, n =>
    {
        n.gameObject.AddComponent<Animator>();
        n.gameObject.AddComponent<AudioSource>();
        n.HandSocket = new GameObject(name + "Hand").transform;
        n.HandSocket.SetParent(n.transform);
        n.SetMovement(MovementBase.CreateIdle());
        n.transform.position = at;
        setup?.Invoke(n);
    });

    /// <summary>The finger on the joystick: pushed full ahead, or let go.</summary>
    internal static void Stick(bool ahead)
    {
        // Letting go is a single pointer-up. Pushing ahead is a pointer-down at the origin
        // followed by a drag 100 units up the y axis.
        Joystick pad = InputController.instance.Joystick;
        if (!ahead) { pad.OnPointerUp(new PointerEventData(null)); return; }
        pad.OnPointerDown(new PointerEventData(null) { position = Vector2.zero });
        pad.OnDrag(new PointerEventData(null) { position = new Vector2(0, 100) });
    }

    /// <summary>
    /// Waits up to 8 simulated seconds for OutsideMissionState with no comic open, and returns
    /// false on timeout so the caller's assert fails.
    /// </summary>
    static bool BackInFreeRoam(MissionContext ctx) => Engine.RunUntil(() => ctx.state is OutsideMissionState && !Talking, 8f);

    // ---------------------------------------------------------------- J42 mission 1: van race

    static MissionContext Mission1(float vanFinishZ = 250)
    {
        // The flag is static, so it is cleared before every mission 1 build rather than left over
        // from another test.
        Mission04Extension.MissionCompleted = false;
        // The first callback sets up the shared context; the second sets up the mission extension.
        return MissionScene.Build<NewMission_01_Extension>(c =>
        {
            c.missionType = MissionType.MAINMISSION;
            c.dialogue = Script(2);
            c.Opponent.gameObject.AddComponent<AudioSource>();
            c.Opponent.HandSocket = new GameObject("Exhaust").transform;
            // The smoke particle system sits under the van's exhaust socket; the win test finds it
            // there afterwards and expects its emission off.
            new GameObject("Smoke").AddComponent<ParticleSystem>().transform.SetParent(c.Opponent.HandSocket);
            c.OpponentStart.position = new Vector3(40, 1, 10);
            c.PlayerEnd.position = new Vector3(10, 1, 100);
        }, m =>
        {
            // The track runs 20 units past the van's finish, so the van always crosses
            // EnemyFinish; with the default 250 the track ends at z 270.
            m.RaceTrack = Path("Track", new Vector3(40, 1, 60), new Vector3(40, 1, vanFinishZ + 20));
            m.deadzones = new[] { 5f, 5f };
            // These two values drive the van's speed-up near the player, traced by the rows of the
            // speed-up test.
            m.additionalSpeed = 15; m.PlayerCloseThreshold = 250;
            // The player's finish at z 60 is far nearer than the van's default finish at z 250, so
            // a player pushing ahead wins first.
            m.FinishLine = Zone("Finish", new Vector3(10, 1, 60), new Vector3(20, 4, 2));
            m.EnemyFinish = Zone("VanFinish", new Vector3(40, 1, vanFinishZ), new Vector3(20, 4, 2));
            // The hit collider starts inactive; Race expects it to be on once the countdown
            // releases the van.
            m.VanHitCollider = Zone("VanHit", Vector3.zero, Vector3.one);
            m.VanHitCollider.gameObject.SetActive(false);
            m.BridgeExplosion = new GameObject("Explosion").AddComponent<ParticleSystem>();
            m.BridgeSmoke = new GameObject("BridgeSmoke").AddComponent<ParticleSystem>();
            m.BridgeSmoke.gameObject.SetActive(false);
            m.BridgeSection = new GameObject("Bridge");
            m.cameraPosition = new GameObject("CinematicView").transform;
            m.cameraPosition.position = new Vector3(0, 30, 200);
            var walker = Npc<NPCController>("Walker", new Vector3(-50, 1, 0));
            // One walker patrols from z 0 to z 40 at x -60 with runThreshold 10; the win test
            // expects it on AI_PatrolMovement once the race starts.
            m.obstacles = new[] { new NewMission_01_Extension.Obstacle { obstacle = walker, start = Path("WalkerStart", Vector3.zero).GetChild(0),
                path = Path("WalkerPath", new Vector3(-60, 1, 0), new Vector3(-60, 1, 40)), direction = true, runThreshold = 10 } };
        });
    }

    /// <summary>Starts mission 1 and reads its dialogue; the countdown then runs.</summary>
    static NewMission_01_Extension Race(MissionContext ctx)
    {
        Assert.True(MissionScene.Start(ctx));
        var m = (NewMission_01_Extension)ctx.missionExtension;
        // Neither the player nor the van may move while the opening dialogue shows.
        Assert.False(ctx.Player.canMove || ctx.Opponent.canMove);
        Talk();
        // After 3.9 s the van must still be waiting, and it must be released within the next 0.5
        // s, which pins the countdown between 3.9 and 4.4 s after the dialogue.
        Engine.Run(3.9f);
        Assert.False(ctx.Opponent.canMove);
        Assert.True(Engine.RunUntil(() => ctx.Opponent.canMove, 0.5f));
        // Player movement and the van-hit collider must switch on together with the van.
        Assert.True(ctx.Player.canMove && m.VanHitCollider.gameObject.activeSelf);
        return m;
    }

    [Fact]
    public void J42_WinningTheRaceBlowsTheBridgeWhenTheVanArrives()
    {
        MissionContext ctx = Mission1();
        // The score starts at 0 so the later check sees exactly the mission's 500 reward.
        GMRewrite.SetScore(0);
        var m = Race(ctx);
        var walker = m.obstacles[0].obstacle;
        Assert.IsType<AI_PatrolMovement>(walker.movement);

        Stick(true);
        // The win comes within 6 s of holding the stick. The finish line then hides, but the
        // bridge stands and the state stays InProgressState until the van finishes.
        Assert.True(Engine.RunUntil(() => ctx.Win, 6f));
        Stick(false);
        Assert.False(m.FinishLine.gameObject.activeSelf);
        Assert.True(m.BridgeSection.activeSelf);   // the race goes on until the van reaches its finish
        Assert.IsType<InProgressState>(ctx.state);

        // The van reaching its finish hides EnemyFinish. One more frame must move the camera to
        // cameraPosition, hide the gameplay controls, remove the bridge, start the smoke and emit
        // 200 explosion particles.
        Assert.True(Engine.RunUntil(() => !m.EnemyFinish.gameObject.activeSelf, 20f));
        Engine.Frame();
        Assert.Equal(m.cameraPosition.position, CameraRewrite.instance.transform.position);
        Assert.False(InputController.instance.GameplayContainer.activeSelf);
        Assert.False(m.BridgeSection.activeSelf);
        Assert.True(m.BridgeSmoke.gameObject.activeSelf);
        Assert.Equal(200, m.BridgeExplosion.emitted);

        // In free roam the bridge and smoke are both off and controls return. The tuple expects
        // completion, one completion, a score of 500 and the van's Speed stat back at 0.
        Assert.True(BackInFreeRoam(ctx));
        Assert.False(m.BridgeSection.activeSelf);
        Assert.False(m.BridgeSmoke.gameObject.activeSelf);
        Assert.True(InputController.instance.GameplayContainer.activeSelf);
        Assert.Equal((true, 1, 500, 0), (ctx.MissionCompleted, ctx.CompletionCount, GMRewrite.GetScore(), ctx.Opponent.Speed.stat));
        Assert.False(ctx.Opponent.HandSocket.GetComponentInChildren<ParticleSystem>().emission.enabled);
    }

    [Fact]
    public void J42_TheVanFirstLosesAndLeavesTheBridgeAndTheReplayVanIsNoFaster()
    {
        // The player never moves here, so the van reaches its finish at z 120 first. The mission
        // fails once, with no explosion and the bridge left standing.
        MissionContext ctx = Mission1(vanFinishZ: 120);
        var m = Race(ctx);
        Assert.True(Engine.RunUntil(() => !m.EnemyFinish.gameObject.activeSelf, 20f));
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal((false, 1, 0), (ctx.MissionCompleted, ctx.FailureCount, m.BridgeExplosion.emitted));
        Assert.True(m.BridgeSection.activeSelf);
        Assert.False(m.VanHitCollider.gameObject.activeSelf);

        Engine.Run(1.5f);
        Race(ctx);
        // Placing the player 300 units off, beyond the 250 threshold, must leave the replayed van
        // at its base 17.5, so the loss did not raise its speed.
        ctx.Player.transform.position = ctx.Opponent.transform.position + new Vector3(300, 0, 0);
        Engine.Frame();
        Assert.Equal(17.5f, ctx.Opponent.Speed.baseValue);
    }

    /// <summary>
    /// The rows fit a linear ramp inside the 250 threshold: speed = 17.5 + 15 × (1 − distance/250).
    /// A distance of 100 gives 26.5, 0 gives 32.5, and 260, beyond the threshold, stays at 17.5.
    /// </summary>
    [Theory]
    [InlineData(100, 17.5f + 15 * 0.6f)]
    [InlineData(0, 17.5f + 15)]
    [InlineData(260, 17.5f)]
    public void J42_TheVanSpeedsUpAsThePlayerComesClose(float distance, float speed)
    {
        MissionContext ctx = Mission1();
        Race(ctx);
        // The offset is along x only, so the distance equals the row's value exactly.
        ctx.Player.transform.position = ctx.Opponent.transform.position + new Vector3(-distance, 0, 0);
        Engine.Frame();
        Assert.Equal(speed, ctx.Opponent.Speed.baseValue, 0.1f);
    }

    // ---------------------------------------------------------------- J43 mission 2-1: park crossing

    static MissionContext Mission21(float throwRatio, params Vector3[] opponents) =>
        MissionScene.Build<NewMission_02_1_Extension>(c =>
        {
            c.missionType = MissionType.MAINMISSION;
            c.dialogue = Script(12, 5, 10);
        }, m =>
        {
            m.poolSize = 10;
            m.rockPrefab = new GameObject("Rock");
            m.throwPunchRatio = throwRatio;
            m.throwMoveSpeed = 5; m.punchMoveSpeed = 5;
            // Every test here passes a throwRatio of 0. punchDistance is 4 units, and the punch
            // test steps the player 8 units aside to get out of reach.
            m.rocksToThrow = 5; m.rockSpread = 5; m.rockThrowDistance = 75; m.punchDistance = 4;
            // Each position given becomes one bully, named Bully0, Bully1 and so on in order.
            m.AllOpponents = opponents.Select((at, i) => (Entity)Npc<NPCController>("Bully" + i, at)).ToArray();
            m.FinishLine = Zone("ParkExit", new Vector3(10, 1, 60), new Vector3(20, 4, 2));
        });

    static NewMission_02_1_Extension Cross(MissionContext ctx)
    {
        Assert.True(MissionScene.Start(ctx));
        // Movement unlocks only once the opening dialogue has closed.
        Assert.False(ctx.Player.canMove);
        Talk();
        Assert.True(ctx.Player.canMove);
        return (NewMission_02_1_Extension)ctx.missionExtension;
    }

    [Fact]
    public void J43_CrossingTheParkWinsAndPutsTheOpponentsBack()
    {
        MissionContext ctx = Mission21(0, new Vector3(-40, 1, 30), new Vector3(60, 1, 40));
        Entity[] bullies = ((NewMission_02_1_Extension)ctx.missionExtension).AllOpponents;
        Vector3[] start = bullies.Select(b => b.transform.position).ToArray();
        // OpponentStart is captured before the run; after the win the player is expected back at
        // this spot.
        Vector3 opponentStart = ctx.OpponentStart.position;
        var m = Cross(ctx);
        Assert.All(bullies, b => Assert.IsType<AI_PatrolMovement>(b.movement));

        Stick(true);
        Assert.True(Engine.RunUntil(() => ctx.Win, 6f));
        Stick(false);
        Engine.Frame();
        Assert.Equal("line 5", DialogueComic.instance.textRight.GetComponent<UnityEngine.UI.Text>().text);
        Assert.NotEqual(start[0], bullies[0].transform.position);
        Talk();
        Assert.True(BackInFreeRoam(ctx));
        // Health still at 10 shows no punch landed. The bullies must then be back on their start
        // spots and idle.
        Assert.Equal((true, 1, 10f), (ctx.MissionCompleted, ctx.CompletionCount, ctx.Player.Health.currentValue));
        Assert.Equal(opponentStart, ctx.Player.transform.position);
        Assert.Equal(start, bullies.Select(b => b.transform.position));
        Assert.All(bullies, b => Assert.IsType<AI_IdleMovement>(b.movement));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void J43_APunchKnocksThePlayerOverOnlyWithinReach(bool stays)
    {
        MissionContext ctx = Mission21(0, new Vector3(10, 1, 25));
        Entity bully = ((NewMission_02_1_Extension)ctx.missionExtension).AllOpponents[0];
        var player = (PlayerController)GMRewrite.currentCharacter;
        Cross(ctx);
        // canMove turning false marks the wind-up; 0.8 s later the punch has resolved.
        Assert.True(Engine.RunUntil(() => !bully.canMove, 5f));   // it reached the player and winds up
        // Stepping 8 units aside makes the punch miss, so health stays 10 and no TakeDamage flag
        // is set; staying in place takes health to 9.
        if (!stays) player.transform.position += new Vector3(8, 0, 0);
        Engine.Run(0.8f);
        Assert.Equal((stays, stays ? 9f : 10f), (player.hit, player.Health.currentValue));
        Assert.Equal(stays, player.anim.GetBool("TakeDamageR") || player.anim.GetBool("TakeDamageL"));
        // Either way, the bully can move again after the punch.
        Assert.True(bully.canMove);

        // Quitting counts as neither a win nor a failure. The bully goes back to its spawn and the
        // player to OpponentEnd.
        ctx.ExitToFreeroam();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal(new Vector3(10, 1, 25), bully.transform.position);
        Assert.Equal(ctx.OpponentEnd.position, player.transform.position);
        Assert.Equal((false, 0), (ctx.Win, ctx.FailureCount));
    }

    [Fact]
    public void J43_LeavingMidPunchFreesThePuncherForTheNextTry()
    {
        MissionContext ctx = Mission21(0, new Vector3(10, 1, 25));
        Entity bully = ((NewMission_02_1_Extension)ctx.missionExtension).AllOpponents[0];
        Cross(ctx);
        Assert.True(Engine.RunUntil(() => !bully.canMove, 5f));
        // Quitting during the wind-up must still release the bully; otherwise a later attempt
        // would start with it unable to move.
        ctx.ExitToFreeroam();
        Assert.True(BackInFreeRoam(ctx));
        Assert.True(bully.canMove);
    }

    // ---------------------------------------------------------------- J44 mission 2-2: sneak past the sweepers

    /// <summary>The dog walks to a spot (two frames, so a physics step sees it there).</summary>
    static void WalkTo(float x, float z)
    {
        GMRewrite.currentCharacter.transform.position = new Vector3(x, 1, z);
        Engine.Run(2 / 60f);
    }

    static NPCController Sweeper(string name, Vector3 at) => Npc<NPCController>(name, at, n =>
    {
        // A trigger capsule of radius 6 on the sweeper acts as its sight; standing 3 units from a
        // sweeper falls inside it.
        var eyes = n.gameObject.AddComponent<CapsuleCollider>();
        eyes.isTrigger = true;
        eyes.radius = 6;
        n.gameObject.AddComponent<PlayerDetector>();
    });

    static PlayerDetector Spot(string name, float x, float z)
    {
        // Lure spots are 8 by 8 trigger boxes, so walking to a spot's centre puts the dog inside
        // it.
        var zone = Zone(name, new Vector3(x, 1, z), new Vector3(8, 4, 8));
        return zone.gameObject.AddComponent<PlayerDetector>();
    }

    /// <summary>Mission 2-2 in either of its two extensions, whose fields are the same: the sweeper
    /// (opponent) guards the finish, the victim stands in the way behind the bark spot.</summary>
    static MissionContext Mission22<T>(Action<T> more = null) where T : MissionExtension
    {
        MissionContext ctx = MissionScene.Build<T>(c =>
        {
            c.missionType = MissionType.MAINMISSION;
            c.dialogue = Script(22, Enumerable.Range(10, 12).ToArray());
            // The default opponent is replaced by a sweeper whose start is at z 55, just before
            // the finish at z 70.
            UnityEngine.Object.Destroy(c.Opponent.gameObject);
            c.Opponent = Sweeper("Sweeper", Vector3.zero);
            c.OpponentStart.position = new Vector3(10, 1, 55);
        }, m =>
        {
            // dynamic lets one builder set the same-named fields on either extension type; a field
            // missing from one of them would fail only at run time.
            dynamic x = m;
            x.Victim = Sweeper("Victim", new Vector3(-30, 1, 0));
            x.VictimStart = Path("VictimStart", new Vector3(10, 1, 40)).GetChild(0);
            // VictimEnd is the same point as VictimStart.
            x.VictimEnd = x.VictimStart;
            x.VictimRoute = Path("VictimRoute", new Vector3(-60, 1, 40));
            // The sweeper route starts at the origin; the dig test expects digging to move this
            // first point onto the dig spot.
            x.OpponentRoute = Path("SweeperRoute", Vector3.zero, new Vector3(80, 1, 90));
            x.FinishLine = Zone("Finish", new Vector3(10, 1, 70), new Vector3(20, 4, 2));
            x.BarkTrigger = Spot("BarkSpot", 10, 28);
            x.DigTrigger = Spot("DigSpot", 30, 15);
            more?.Invoke(m);
        });
        // The two map fragments are assigned after the build; the win test expects both to be
        // active.
        DialogueComic.instance.mapFragments = new[] { new GameObject("Fragment1"), new GameObject("Fragment2") };
        return ctx;
    }

    static void Sneak(MissionContext ctx)
    {
        Assert.True(MissionScene.Start(ctx));
        Talk();
        // Sweeping must already be on once the opening dialogue closes; the 0.1 s run then
        // advances the sweepers before the dog moves.
        Assert.True(ctx.Opponent.anim.GetBool("Sweeping"));
        Engine.Run(0.1f);
    }

    [Fact]
    public void J44_DigAndBarkLureTheSweepersAndTheFinishIsReachedUnseen()
    {
        MissionContext ctx = Mission22<BrandNewMission_02_2_Extension>();
        var m = (BrandNewMission_02_2_Extension)ctx.missionExtension;
        Entity victim = m.Victim;
        GMRewrite.SetScore(0);
        Sneak(ctx);

        // Standing on the dig spot shows the dig button. Digging opens a comic and moves the
        // sweeper route's first point to the dig spot.
        WalkTo(30, 15);
        Assert.True(InputController.instance.DigButton.gameObject.activeSelf);
        InputController.instance.Dig();
        Assert.True(Engine.RunUntil(() => Talking, 5f));
        Assert.Equal(new Vector3(30, 1, 15), m.OpponentRoute.GetChild(0).position);
        Talk();
        Assert.True(Engine.RunUntil(() => ctx.Player.canMove, 2f));
        // Reaching the bark spot shows the jump button and opens the bark hint at once; barking
        // then brings another comic.
        WalkTo(10, 28);
        Assert.True(InputController.instance.JumpButton.gameObject.activeSelf);
        Assert.True(Talking);   // the bark hint
        Talk();
        InputController.instance.Bark();
        Assert.True(Engine.RunUntil(() => Talking, 2f));
        Talk();

        // Waits until the victim is more than 20 units from its start spot and the sweeper is
        // beyond x 40, leaving the way to the finish clear.
        Assert.True(Engine.RunUntil(() => Vector3.Distance(victim.transform.position, new Vector3(10, 1, 40)) > 20
                                          && ctx.Opponent.transform.position.x > 40, 10f));
        // The dog goes through z 50 before reaching the finish at z 70, and the win is set on
        // arrival.
        WalkTo(10, 50);
        WalkTo(10, 70);
        Assert.True(ctx.Win);
        Assert.True(DialogueComic.instance.mapFragments.All(f => f.activeSelf));
        Talk();
        Assert.True(BackInFreeRoam(ctx));
        // The tuple expects completion, one completion, a score of 500 and health untouched at 10.
        Assert.Equal((true, 1, 500, 10f), (ctx.MissionCompleted, ctx.CompletionCount, GMRewrite.GetScore(), ctx.Player.Health.currentValue));
        Assert.False(m.BarkTrigger.gameObject.activeSelf || m.DigTrigger.gameObject.activeSelf);
        Assert.False(ctx.Opponent.anim.GetBool("Sweeping") || victim.anim.GetBool("Sweeping"));
        Assert.True(InputController.instance.JumpButton.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("Sweeper")]
    [InlineData("Victim")]
    public void J44_BeingSeenByEitherSweeperKnocksThePlayerOverAndLoses(string seenBy)
    {
        MissionContext ctx = Mission22<BrandNewMission_02_2_Extension>();
        var m = (BrandNewMission_02_2_Extension)ctx.missionExtension;
        // Walking 3 units beside whichever sweeper the row names puts the dog inside its radius-6
        // sight.
        Entity sweeper = seenBy == "Sweeper" ? ctx.Opponent : m.Victim;
        Sneak(ctx);
        WalkTo(sweeper.transform.position.x + 3, sweeper.transform.position.z);
        // Being seen freezes the player at once and sets SweepAttack. A comic follows within 3 s,
        // with health down to 9.
        Assert.False(ctx.Player.canMove);
        Assert.True(sweeper.anim.GetBool("SweepAttack"));
        Assert.True(Engine.RunUntil(() => Talking, 3f));
        Assert.Equal(9f, ctx.Player.Health.currentValue);
        Talk();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal((false, 1), (ctx.MissionCompleted, ctx.FailureCount));

        Engine.Run(1.5f);
        Sneak(ctx);   // a retry starts with both sweepers watching again
        Assert.True(ctx.Opponent.GetComponent<CapsuleCollider>().enabled && m.Victim.GetComponent<CapsuleCollider>().enabled);
        // The bark and dig spots must also be active again on the retry.
        Assert.True(m.BarkTrigger.gameObject.activeSelf && m.DigTrigger.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J44_TheOlderExtensionWinsUnseenLosesSeenAndPutsTheSweepersBack(bool seen)
    {
        // The older extension takes a timeScale and two delays, set here; the quit test builds it
        // with its own defaults.
        MissionContext ctx = Mission22<NewMission_02_2_Extension>(m => { m.timeScale = 1; m.delay1 = 0.25f; m.delay2 = 1.5f; });
        var m = (NewMission_02_2_Extension)ctx.missionExtension;
        Sneak(ctx);
        // This extension places the victim on VictimStart when the mission starts.
        Assert.Equal(m.VictimStart.position, m.Victim.transform.position);
        WalkTo(30, 15);
        InputController.instance.Dig();
        Assert.True(Engine.RunUntil(() => Talking, 5f));
        Talk();
        Assert.True(Engine.RunUntil(() => ctx.Player.canMove, 2f));
        WalkTo(10, 28);
        Talk();   // the bark hint
        InputController.instance.Bark();
        Assert.True(Engine.RunUntil(() => Talking, 4f));
        Talk();
        // Unlike the newer extension's check, the sweeper here must settle within 4 units of the
        // dig spot.
        Assert.True(Engine.RunUntil(() => Vector3.Distance(m.Victim.transform.position, new Vector3(10, 1, 40)) > 20
                                          && Vector3.Distance(ctx.Opponent.transform.position, new Vector3(30, 1, 15)) < 4, 10f));
        // The seen case stands 3 units from the sweeper along z; the unseen case walks through to
        // the finish.
        if (seen) WalkTo(ctx.Opponent.transform.position.x, ctx.Opponent.transform.position.z + 3);
        else { WalkTo(10, 50); WalkTo(10, 70); }
        Assert.True(Engine.RunUntil(() => Talking, 3f));
        Assert.Equal("line " + (seen ? 10 : 12), DialogueComic.instance.textLeft.GetComponent<UnityEngine.UI.Text>().text);
        Talk();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal((!seen, seen ? 1 : 0), (ctx.MissionCompleted, ctx.FailureCount));
        Assert.False(ctx.Opponent.anim.GetBool("Sweeping") || m.Victim.anim.GetBool("Sweeping"));
        Assert.True(ctx.Opponent.GetComponent<CapsuleCollider>().enabled && m.Victim.GetComponent<CapsuleCollider>().enabled);
        Assert.True(m.DigTrigger.gameObject.activeSelf);
    }

    [Fact]
    public void J44_TheOlderExtensionCleansUpAfterAQuitSoTheRetryCanLureTheSweeperAgain()
    {
        MissionContext ctx = Mission22<NewMission_02_2_Extension>();
        var m = (NewMission_02_2_Extension)ctx.missionExtension;
        Sneak(ctx);
        WalkTo(30, 15);
        InputController.instance.Dig();
        Assert.True(Engine.RunUntil(() => Talking, 5f));
        Talk();                 // the sweeper is lured to the dig spot
        ctx.ExitToFreeroam();   // quit from the pause menu
        // Talk runs inside the wait, so any comics shown on the way out are closed until the state
        // is OutsideMissionState.
        Assert.True(Engine.RunUntil(() => { Talk(); return ctx.state is OutsideMissionState; }, 8f));
        Assert.False(ctx.Opponent.anim.GetBool("Sweeping") || m.Victim.anim.GetBool("Sweeping"));

        Engine.Run(1.5f);
        Sneak(ctx);
        // After the quit and a 1.5 s gap, the dig spot must be active again so the retry can lure
        // the sweeper.
        Assert.True(m.DigTrigger.gameObject.activeSelf);
    }

    // ---------------------------------------------------------------- J45 mission 2-3: roll to get petted

    static NPCController Petter(string name, Vector3 at) => Npc<NPCController>(name, at, n =>
    {
        // Adds the IK add-on and a PlayAnimOnAwake set to the Talking bool with value true; the
        // win test expects the owner's Talking to be true again at the end.
        n.gameObject.AddComponent<NPC_IKAddon>();
        var talk = n.gameObject.AddComponent<PlayAnimOnAwake>();
        talk.conditionName = "Talking";
        talk.animType = PlayAnimOnAwake.AnimType.Bool;
        talk.boolValue = true;
    });

    static MissionContext Mission23(params int[] smallDogs)
    {
        // dog is assigned inside the context callback, once the scene has its current character.
        var dog = (PlayerController)null;
        MissionContext ctx = MissionScene.Build<Mission02_3Extension>(c =>
        {
            c.missionType = MissionType.MAINMISSION;
            c.dialogue = Script(16, 7, 13, 15);
            UnityEngine.Object.Destroy(c.Opponent.gameObject);
            c.Opponent = Petter("Owner", Vector3.zero);
            c.OpponentStart.position = new Vector3(30, 1, 30);
            dog = (PlayerController)GMRewrite.currentCharacter;
            // Two ear targets at ±0.2 in x, 1.5 up and 0.5 forward are parented under the dog
            // without keeping world position, so they follow it. The left ear is child 0 and the
            // right ear child 1.
            dog.anim.Play("idle", 0);
            dog.LeftHeadIKTarget = Path("Ears", new Vector3(-0.2f, 1.5f, 0.5f), new Vector3(0.2f, 1.5f, 0.5f)).GetChild(0);
            dog.RightHeadIKTarget = dog.LeftHeadIKTarget.parent.GetChild(1);
            dog.LeftHeadIKTarget.parent.SetParent(dog.transform, false);
        }, m =>
        {
            m.Victim = Petter("Kid", new Vector3(-30, 1, 0));
            m.VictimStart = Path("KidStart", new Vector3(20, 1, 40)).GetChild(0);
            m.VictimEnd = Path("KidEnd", new Vector3(-20, 1, 40)).GetChild(0);
            // The roll zone is a 10 by 10 box centred at x 10, z 30. The finish starts inactive,
            // and only a pet opens it.
            m.RollTrigger = Zone("RollZone", new Vector3(10, 1, 30), new Vector3(10, 4, 10));
            m.FinishLine = Zone("Finish", new Vector3(10, 1, 70), new Vector3(20, 4, 2));
            m.FinishLine.gameObject.SetActive(false);
            m.smallDogIDs = smallDogs;
        });
        DialogueComic.instance.mapFragments = Enumerable.Range(0, 3).Select(i => new GameObject("Fragment" + i)).ToArray();
        // Unlike the other builders, this one also starts the mission and closes its opening
        // dialogue, so tests begin with the dog free to move.
        Assert.True(MissionScene.Start(ctx));
        Talk();
        Assert.True(ctx.Player.canMove);
        return ctx;
    }

    [Fact]
    public void J45_RollingInTheZoneGetsThePetThatOpensTheFinish()
    {
        MissionContext ctx = Mission23(5);
        var m = (Mission02_3Extension)ctx.missionExtension;
        var dog = (PlayerController)ctx.Player;
        Animator owner = ctx.Opponent.anim;
        Assert.Equal(m.VictimStart.position, m.Victim.transform.position);
        WalkTo(10, 30);
        InputController.instance.Roll();
        // One frame after Roll the dog is rolling and the roll zone has hidden, so it cannot fire
        // twice.
        Engine.Frame();
        Assert.True(dog.rolling);
        Assert.False(m.RollTrigger.gameObject.activeSelf);

        // The owner starts PetDog within 2.5 s, stands 6.5 units from the dog to two decimals, and
        // the dog is held still.
        Assert.True(Engine.RunUntil(() => owner.GetBool("PetDog"), 2.5f));
        Assert.Equal(6.5f, Vector3.Distance(dog.transform.position, ctx.Opponent.transform.position), 2);
        Assert.False(dog.canMove);
        // After 1.2 s the hand IK weight is about 1, and the hands cross over: the left hand is on
        // the right ear target and the right hand on the left.
        Engine.Run(1.2f);
        Assert.Equal(1.0, owner.GetIKPositionWeight(AvatarIKGoal.LeftHand), 0.05);
        Assert.Equal(dog.RightHeadIKTarget.position, owner.GetIKPosition(AvatarIKGoal.LeftHand));
        Assert.Equal(dog.LeftHeadIKTarget.position, owner.GetIKPosition(AvatarIKGoal.RightHand));
        Assert.False(m.FinishLine.gameObject.activeSelf);

        // The comic after the pet comes within 6 s with the hand weight back to 0; closing it
        // opens the finish and frees the dog.
        Assert.True(Engine.RunUntil(() => Talking, 6f));
        Assert.Equal(0f, owner.GetIKPositionWeight(AvatarIKGoal.LeftHand));
        Talk();
        Assert.True(m.FinishLine.gameObject.activeSelf && dog.canMove);
        WalkTo(10, 70);
        Assert.True(ctx.Win);
        Talk();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal((true, 1), (ctx.MissionCompleted, ctx.CompletionCount));
        // After the win the roll zone is back, the finish is hidden again, the kid is at VictimEnd
        // and the owner is talking.
        Assert.True(m.RollTrigger.gameObject.activeSelf);
        Assert.False(m.FinishLine.gameObject.activeSelf);
        Assert.Equal(m.VictimEnd.position, m.Victim.transform.position);
        Assert.True(owner.GetBool("Talking"));
    }

    [Theory]
    [InlineData(false, "Owner", 6.5f)]
    [InlineData(true, "Kid", 3.5f)]
    public void J45_ASmallDogIsPettedByTheKidAndCloser(bool small, string petter, float distance)
    {
        // An empty list names no dog; the row passing { 0 } expects the kid to pet, at 3.5 units
        // instead of the owner's 6.5.
        MissionContext ctx = Mission23(small ? new[] { 0 } : new int[0]);
        var m = (Mission02_3Extension)ctx.missionExtension;
        Entity who = petter == "Owner" ? ctx.Opponent : m.Victim;
        WalkTo(10, 30);
        InputController.instance.Roll();
        Assert.True(Engine.RunUntil(() => who.anim.GetBool("PetDog"), 2.5f));
        Assert.Equal(distance, Vector3.Distance(ctx.Player.transform.position, who.transform.position), 2);
    }

    [Fact]
    public void J45_InFirstPersonThePetIsSeenInLookModeAndThePadComesBack()
    {
        // firstPerson is switched on after the builder has already started the mission.
        MissionContext ctx = Mission23();
        ((Mission02_3Extension)ctx.missionExtension).firstPerson = true;
        WalkTo(10, 30);
        InputController.instance.Roll();
        Assert.True(Engine.RunUntil(() => ctx.Opponent.anim.GetBool("PetDog"), 2.5f));
        // _controlMethod is 2 while the pet plays and returns to 0 once the comic opens.
        Assert.Equal(2, GMRewrite._controlMethod);
        Assert.True(Engine.RunUntil(() => Talking, 8f));
        Assert.Equal(0, GMRewrite._controlMethod);
    }

    [Fact]
    public void J45_RollingOutsideTheZoneGetsNoPetAndLeavingMidPetLetsGo()
    {
        MissionContext ctx = Mission23();
        var m = (Mission02_3Extension)ctx.missionExtension;
        // z 50 lies outside the roll zone, which spans z 25 to 35, so rolling there gives no pet,
        // the finish stays closed and walking to it does not win.
        WalkTo(10, 50);
        InputController.instance.Roll();
        Engine.Run(4.5f);
        Assert.False(ctx.Opponent.anim.GetBool("PetDog") || m.FinishLine.gameObject.activeSelf);
        WalkTo(10, 70);
        Assert.False(ctx.Win);

        WalkTo(10, 30);
        InputController.instance.Roll();
        Assert.True(Engine.RunUntil(() => ctx.Opponent.anim.GetBool("PetDog"), 2.5f));
        // Quitting half a second into the pet must clear PetDog and the hand IK weight, count no
        // failure, restore the roll zone and free the dog.
        Engine.Run(0.5f);
        ctx.ExitToFreeroam();
        Assert.True(BackInFreeRoam(ctx));
        Assert.False(ctx.Opponent.anim.GetBool("PetDog"));
        Assert.Equal(0f, ctx.Opponent.anim.GetIKPositionWeight(AvatarIKGoal.LeftHand));
        Assert.Equal((false, 0), (ctx.MissionCompleted, ctx.FailureCount));
        Assert.True(m.RollTrigger.gameObject.activeSelf);
        Assert.True(ctx.Player.canMove);
    }
}
