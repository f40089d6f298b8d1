/*
 * Builds small Unity worlds in code and checks how NPCs are set up, move, react and get pooled.
 * Static helpers create the objects the gameplay scene holds: ground, audio manager, dog, trigger
 * boxes, NPCs, routes, HUD and camera. Each test puts these together, steps time with Engine.Run,
 * Engine.Frame or Engine.RunUntil, and then asserts on positions, animator parameters, movement
 * objects and GMRewrite's score. Player writes GMRewrite's static character, mission and control
 * settings, so tests call it before anything that reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>NPCs and the city (J60-J65): the scene's objects built as the scene holds them.</summary>
public class NpcTests : World
{
    // ---- scene pieces ----

    protected static void Ground()
    {
        var g = new GameObject("Ground");
        g.AddComponent<BoxCollider>().size = new Vector3(4000, 1, 4000);
        // The box is 1 high and centred at y = -0.5, so its top face sits exactly at y = 0 and
        // anything placed at y = 1 starts one unit above the floor.
        g.transform.position = new Vector3(0, -0.5f, 0);
    }

    /// <summary>
    /// Each of the four clip slots gets its own new AudioClip, so a test can tell which sound
    /// played by comparing references, as the vehicle test does with drivebyLarge and tireScreech.
    /// </summary>
    protected static AudMgr Audio() => Make<AudMgr>("AudMgr", a =>
    {
        a.SFXSource = a.gameObject.AddComponent<AudioSource>();
        a.tireScreech = new AudioClip(); a.drivebyLarge = new AudioClip();
        a.getHit = new AudioClip(); a.jumpAttack = new AudioClip();
    });

    protected static PlayerController Player(Vector3 at, int id = 0)
    {
        // Builds the dog with an Animator, an AudioSource and the sniff, dig-particle and head IK
        // objects its controller holds. It is then put on the Player layer at the given spot and
        // its serialized ID is written through Id.
        var p = Make<PlayerController>("Dog", d =>
        {
            d.gameObject.AddComponent<Animator>();
            d.gameObject.AddComponent<AudioSource>();
            d.sniff = new GameObject("Sniff");
            d.digParticles = new GameObject("Dig").AddComponent<ParticleSystem>();
            d.LeftHeadIKTarget = new GameObject("L").transform;
            d.RightHeadIKTarget = new GameObject("R").transform;
            // Both IK targets are parented to the dog so they follow it when it moves or turns.
            d.LeftHeadIKTarget.SetParent(d.transform); d.RightHeadIKTarget.SetParent(d.transform);
            d.gameObject.layer = LayerMask.NameToLayer("Player");
            d.transform.position = at;
            Id(d, id);
        });
        // Every call overwrites GMRewrite's shared statics: it sets this dog as the current
        // character, clears the mission, allows control changes and selects control method 0.
        // Values left by an earlier test therefore do not reach the next one.
        GMRewrite.currentCharacter = p;
        GMRewrite.currentMission = null;
        GMRewrite.canChangeControl = true;
        GMRewrite._controlMethod = 0;
        return p;
    }

    // The serialized character ID, as the scene file sets it.
    protected static void Id(Entity e, int id) =>
        typeof(Entity).GetField("characterID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(e, id);

    /// <summary>A trigger box (its collider there before the script wakes, as in the scene).</summary>
    protected static T Trigger<T>(string name, Transform parent, Vector3 localPos, Vector3 size, Action<T> setup = null) where T : MonoBehaviour
    {
        var go = new GameObject(name);
        // The object stays inactive while components are added, so T's Awake and OnEnable only run
        // at SetActive(true) below. By then the trigger collider, its size and the caller's setup
        // are already in place.
        go.SetActive(false);
        // With no parent the object stays at the root and localPosition is its world position, as
        // the bench and vendor zone use it.
        if (parent) go.transform.SetParent(parent);
        go.transform.localPosition = localPos;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        T c = go.AddComponent<T>();
        // The setup callback is optional; a null one is skipped.
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Builds an NPC on the NPCs layer with an Animator and an AudioSource at the given world
    /// position.
    /// </summary>
    protected static NPCController Npc(string name, Vector3 at, Action<NPCController> setup = null) =>
        Make<NPCController>(name, n =>
        {
            n.gameObject.AddComponent<Animator>();
            n.gameObject.AddComponent<AudioSource>();
            n.gameObject.layer = LayerMask.NameToLayer("NPCs");
            n.transform.position = at;
            // The caller's setup runs after the layer and position are set, so it can add
            // components such as NPC_InitialBase or change fields like Speed and HandSocket.
            setup?.Invoke(n);
        });

    protected static Transform Route(params Vector3[] points)
    {
        // Makes one child "P" per point in argument order, so sibling index 0 is the first point.
        // With no points it returns an empty parent, which J61 uses for the no-path case.
        var parent = new GameObject("Route").transform;
        foreach (Vector3 p in points)
        {
            var c = new GameObject("P").transform;
            c.SetParent(parent);
            // Position is set after parenting, so each point lands at its given world position.
            c.position = p;
        }
        return parent;
    }

    static Button Btn(string name, bool on)
    {
        // Jump starts active and the other buttons start hidden; J65 checks that Catch shows up
        // near the vendor and Jump is back after the dog leaves.
        var b = new GameObject(name).AddComponent<Button>();
        b.gameObject.SetActive(on);
        return b;
    }

    static Image Img(string name) => new GameObject(name).AddComponent<Image>();

    /// <summary>The HUD as the gameplay scene holds it, with its own Update running.</summary>
    protected static InputController Hud() => Make<InputController>("HUD", h =>
    {
        h.JumpButton = Btn("Jump", true); h.LanrilorButton = Btn("Lanrilor", false);
        h.CatchButton = Btn("Catch", false); h.DigButton = Btn("Dig", false); h.AttackButton = Btn("Attack", false);
        h.SoundImage = Img("Sound"); h.MusicImage = Img("Music");
        // Four sprite slots each for sound and music, left empty.
        h.SoundSprites = new Sprite[4]; h.MusicSprites = new Sprite[4];
        h.crosshair = Img("Cross"); h.HealthBar = Img("HB"); h.HealthLostBar = Img("HL"); h.StaminaBar = Img("SB");
        h.Score = new GameObject("Score").AddComponent<Text>();
        // Both the pad and its Base parent are made with a RectTransform, so the joystick sits in
        // a two-level UI hierarchy.
        var pad = new GameObject("Pad", typeof(RectTransform));
        pad.transform.SetParent(new GameObject("Base", typeof(RectTransform)).transform);
        h.Joystick = pad.AddComponent<Joystick>();
    });

    /// <summary>
    /// A new object starts at the origin with identity rotation, so this camera looks along +z, as
    /// J62 relies on.
    /// </summary>
    protected static CameraRewrite Cam() => Make<CameraRewrite>("Cam", c => c.gameObject.AddComponent<Camera>());

    /// <summary>
    /// Assert.IsType fails the test unless the movement is exactly T, not a subclass. Otherwise it
    /// returns the movement already cast.
    /// </summary>
    static T Movement<T>(Entity e) where T : MovementBase => Assert.IsType<T>(e.movement);

    /// <summary>
    /// Horizontal distance with height ignored: (3, 5, 4) against (0, 0, 0) gives 5. The vectors
    /// are struct copies, so zeroing y does not touch the caller's values.
    /// </summary>
    static float Flat(Vector3 a, Vector3 b) { a.y = b.y = 0; return Vector3.Distance(a, b); }

    // ---- J60 NPC set-up and update ----

    [Theory]
    [InlineData(NPCMovement.Idle)]
    [InlineData(NPCMovement.Wander)]
    [InlineData(NPCMovement.Patrol)]
    public void J60_SetUpComponentGivesItsMovementWithItsValuesAndGoes(NPCMovement mode)
    {
        Ground();
        Player(new Vector3(0, 1, -50));
        // Wander and Idle get this empty anchor as their target. Patrol gets none and works from
        // the track alone.
        Transform anchor = new GameObject("Anchor").transform;
        Transform track = Route(new Vector3(0, 0, 10), new Vector3(10, 0, 10));
        NPCController npc = Npc("Citizen", new Vector3(0, 1, 0), n =>
        {
            var init = n.gameObject.AddComponent<NPC_InitialBase>();
            init.mode = mode;
            init.target = mode == NPCMovement.Patrol ? null : anchor;
            init.track = track;
            // The asserts below map the six floats in order to runDistanceThreshold,
            // slowDownThreshold, deadzone, baseWaitTime, additionalRandomWaitTime and radius for
            // Wander.
            init.boolValues = new[] { false, false, true, false };
            init.floatValues = new[] { 400f, 6f, 2f, 1f, 0.5f, 4f };
        });

        // One tenth of a second is enough for the initialiser to hand its values to a movement.
        Engine.Run(0.1f);

        // The initialiser is gone after set-up, so only the movement it created carries the values
        // on.
        Assert.Null(npc.GetComponent<NPC_InitialBase>());
        switch (mode)
        {
            case NPCMovement.Idle:
                // The idle movement made by set-up has gravity turned off.
                Assert.False(Movement<AI_IdleMovement>(npc).gravity);
                break;
            case NPCMovement.Wander:
                var w = Movement<AI_WanderMovement>(npc);
                Assert.Same(anchor, w.waypoint);
                // Each float lands in its own field: 400 becomes runDistanceThreshold and 4
                // becomes radius.
                Assert.Equal(new[] { 400f, 6f, 2f, 1f, 0.5f, 4f }, new[] { w.runDistanceThreshold, w.slowDownThreshold, w.deadzone, w.baseWaitTime, w.additionalRandomWaitTime, w.radius });
                break;
            case NPCMovement.Patrol:
                var p = Movement<AI_PatrolMovement>(npc);
                // The patrol's waypoints are the track's children in sibling order.
                Assert.Equal(track.Cast<Transform>(), p.waypoints);
                Assert.False(p.looping);
                Assert.True(p.slowDownClose);
                Assert.Equal(0.5f, p.horizontalOffset);
                Assert.Same(track.GetChild(1), p.currentTarget); // direction false starts at the far end
                break;
        }
    }

    [Fact]
    public void J60_PatrolSetUpHandsOnItsPointAction()
    {
        Ground();
        Player(new Vector3(0, 1, -50));
        int reached = 0;
        Npc("Guard", new Vector3(0, 1, 0), n =>
        {
            var init = n.gameObject.AddComponent<NPC_InitialBase>();
            init.mode = NPCMovement.Patrol;
            // The route has one point, 10 units ahead of the guard.
            init.track = Route(new Vector3(0, 0, 10));
            init.boolValues = new[] { true, false, false, false };
            // Only five floats are given here. The two zero entries in positions four and five
            // match baseWaitTime and additionalRandomWaitTime in the J60 mapping.
            init.floatValues = new[] { 400f, 6f, 2f, 0f, 0f };
            // The UnityEvent listener counts arrivals, showing that set-up passes the
            // initialiser's actionOnPoint on to the patrol.
            init.actionOnPoint.AddListener(() => reached++);
        });

        // RunUntil returns whether the condition came true within the given 10 seconds.
        Assert.True(Engine.RunUntil(() => reached > 0, 10f));
    }

    [Theory]
    [InlineData(100f, false, true)]
    [InlineData(300f, false, false)]
    [InlineData(300f, true, true)]
    public void J60_FarNpcIsNotUpdatedUnlessKeptActive_AnimatorSpeedFollows(float playerDistance, bool keepActive, bool moves)
    {
        Ground();
        // The dog stands on the x axis, 100 or 300 units from the walker. Only keepActive lets the
        // far one move.
        Player(new Vector3(playerDistance, 1, 0));
        NPCController npc = Npc("Walker", new Vector3(0, 1, 0), n => n.activeWhenFarAway = keepActive);
        var patrol = MovementBase.CreatePatrol();
        patrol.horizontalOffset = 0;
        // The single waypoint lies 40 units straight ahead, so a walker that is updated passes z =
        // 3 within the second.
        patrol.SetWaypoint(Route(new Vector3(0, 0, 40)).GetChild(0));
        npc.SetMovement(patrol);

        Engine.Run(1f);

        Assert.Equal(moves, npc.transform.position.z > 3f);
        // The animator's Speed parameter reads 1 while walking and 0 when the NPC is not updated.
        Assert.Equal(moves ? 1f : 0f, npc.anim.GetFloat("Speed"));
        // The culling mode follows activeWhenFarAway: AlwaysAnimate when it is kept active,
        // CullCompletely otherwise.
        Assert.Equal(keepActive ? AnimatorCullingMode.AlwaysAnimate : AnimatorCullingMode.CullCompletely, npc.anim.cullingMode);
    }

    // ---- J61 AI movement ----

    [Theory]
    [InlineData(false, new[] { 0, 1, 2 })]
    [InlineData(true, new[] { 0, 1, 2, 0 })]
    public void J61_PatrolWalksItsRoutePointByPoint(bool looping, int[] expected)
    {
        Ground();
        Player(new Vector3(0, 1, -20));
        NPCController npc = Npc("Guard", new Vector3(0, 1, 0));
        Transform route = Route(new Vector3(0, 0, 10), new Vector3(10, 0, 10), new Vector3(10, 0, 20));
        var patrol = MovementBase.CreatePatrol();
        patrol.direction = true;
        patrol.looping = looping;
        patrol.horizontalOffset = 0;
        // With direction true the route is walked from index 0 upward.
        patrol.SetWaypoints(route, true);
        var reached = new List<int>();
        // actionOnIndex receives the sibling index of each waypoint as it is reached.
        patrol.actionOnIndex = i => reached.Add(i);
        npc.SetMovement(patrol);

        // Three more seconds after the expected count is reached let an unwanted extra arrival
        // show up in reached.
        Engine.RunUntil(() => reached.Count >= expected.Length, 20f);
        Engine.Run(3f);

        // Looping wraps from the last point back to 0, giving 0, 1, 2, 0. A one-way route stops
        // after 2.
        Assert.Equal(expected, reached.Take(expected.Length));
        if (!looping)
        {
            // A non-looping patrol reaches exactly three points, loses its path and stays within 4
            // units of the last point.
            Assert.Equal(3, reached.Count);
            Assert.False(patrol.hasPath);
            Assert.True(Flat(npc.transform.position, route.GetChild(2).position) < 4f);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void J61_PatrolTakesTheDeadzoneOfEachWaypointItHeadsFor(bool forward)
    {
        Ground();
        Player(new Vector3(0, 1, -20));
        NPCController npc = Npc("Guard", new Vector3(0, 1, 0));
        var patrol = MovementBase.CreatePatrol();
        patrol.direction = forward;
        patrol.horizontalOffset = 0;
        patrol.SetWaypoints(Route(), true); // a route with no points gives no path
        Assert.False(patrol.hasPath);
        // A one-point route with a deadzone of 9 is set first and then replaced. Only the second
        // call's route and deadzones may count.
        patrol.SetWaypoints(Route(new Vector3(0, 0, 50)), new[] { 9f });
        patrol.SetWaypoints(Route(new Vector3(0, 0, 10), new Vector3(10, 0, 10), new Vector3(10, 0, 20)), new[] { 3f, 2f, 4f });
        var reached = new List<(int at, float deadzone)>();
        // Records the patrol's deadzone at the moment each index is reached.
        patrol.actionOnIndex = i => reached.Add((i, patrol.deadzone));
        npc.SetMovement(patrol);

        Assert.True(Engine.RunUntil(() => reached.Count >= 5, 40f));
        // The check goes by index, not order, so the same table holds in both directions: any
        // later arrival at index 1 must report 2. The first entry is not checked.
        Assert.All(reached.Skip(1), r => Assert.Equal(new[] { 3f, 2f, 4f }[r.at], r.deadzone));
    }

    [Fact]
    public void J61_PatrolKeepsItsPathThroughOccasionalSlowFrames()
    {
        Ground();
        Player(new Vector3(0, 1, -20));
        NPCController npc = Npc("Walker", new Vector3(0, 1, 0));
        var patrol = MovementBase.CreatePatrol();
        patrol.horizontalOffset = 0;
        patrol.SetWaypoint(Route(new Vector3(0, 0, 200)).GetChild(0));
        npc.SetMovement(patrol);

        // Alternates a quarter second of normal frames with one 0.2-second frame, twenty times.
        // That is about 9 s of uneven frame times, against a target 200 units away.
        for (int i = 0; i < 20; i++) { Engine.Run(0.25f); Engine.Frame(0.2f); }

        Assert.True(patrol.hasPath);
    }

    [Fact]
    public void J61_WanderStaysWithinItsRadiusOfTheAnchor()
    {
        // A fixed seed makes the random wander points and waits repeat on every run.
        UnityEngine.Random.InitState(8);
        Ground();
        Player(new Vector3(0, 1, -20));
        var anchors = new List<Transform>();
        var npcs = new List<NPCController>();
        for (int k = 0; k < 4; k++)
        {
            // Four anchors stand 30 units apart along x, so each stroller wanders its own patch.
            Transform anchor = Route(new Vector3(30 * k, 0, 30)).GetChild(0);
            anchors.Add(anchor);
            npcs.Add(Npc("Stroller", anchor.position + Vector3.up, n =>
            {
                var init = n.gameObject.AddComponent<NPC_InitialBase>();
                init.mode = NPCMovement.Wander;
                init.target = anchor;
                // By the J60 mapping these give radius 3, deadzone 0.5 and waits of 0.2 s plus up
                // to 0.2 s.
                init.floatValues = new[] { 500f, 15f, 0.5f, 0.2f, 0.2f, 3f };
            }));
        }
        // Two frames let each initialiser replace itself with a wander movement before Movement
        // looks it up.
        Engine.Frame(); Engine.Frame();
        var points = new int[4];
        // The copy n is needed: the lambdas would otherwise share k, which is 4 after the loop,
        // and points[4] would be out of range.
        for (int k = 0; k < 4; k++) { int n = k; Movement<AI_WanderMovement>(npcs[k]).actionOnPoint.AddListener(() => points[n]++); }

        float farthest = 0;
        // 1200 frames, each checking every stroller's horizontal distance from its own anchor.
        for (int i = 0; i < 1200; i++)
        {
            Engine.Frame();
            for (int k = 0; k < 4; k++) farthest = Math.Max(farthest, Flat(npcs[k].transform.position, anchors[k].position));
        }

        // Each stroller must reach at least one wander point.
        Assert.All(points, p => Assert.True(p >= 1));
        // The 3.5 limit is the radius of 3 plus half a unit.
        Assert.True(farthest <= 3.5f, "went " + farthest + " from the anchor");

        // One whose anchor is unassigned stands still.
        Movement<AI_WanderMovement>(npcs[0]).waypoint = null;
        Engine.Run(4f);
        Assert.True(npcs[0].Speed.currentValue < 0.01f);
    }

    [Fact]
    public void J61_IdleSlowsToAStop()
    {
        Ground();
        Player(new Vector3(0, 1, -20));
        NPCController npc = Npc("Stopper", new Vector3(0, 1, 0));
        // The NPC starts at speed 8 so the test can watch idle bring it down.
        npc.Speed.currentValue = 8f;
        npc.SetMovement(MovementBase.CreateIdle());

        // Half a second to slow, then the position must not change at all over the next half
        // second.
        Engine.Run(0.5f);
        Vector3 at = npc.transform.position;
        Engine.Run(0.5f);

        Assert.True(npc.Speed.currentValue < 0.01f);
        Assert.Equal(at, npc.transform.position);
        Assert.Equal(0f, npc.anim.GetFloat("Speed"));
    }

    [Fact]
    public void J61_VehicleFollowsItsRouteAndScreechesOnSharpTurns()
    {
        Ground();
        AudMgr audio = Audio();
        Player(new Vector3(0, 1, -20));
        NPCController van = Npc("Van", new Vector3(0, 1, 0), n =>
        {
            // Speed 40 with agility 360 makes this a fast van.
            n.Speed.SetBaseValue(40f);
            n.Agility.SetBaseValue(360f);
            n.HandSocket = new GameObject("Socket").transform;
            n.HandSocket.SetParent(n.transform);
            // The smoke particle system sits under HandSocket; GetComponentInChildren(true) below
            // finds it even if it is inactive.
            new GameObject("Smoke").AddComponent<ParticleSystem>().transform.SetParent(n.HandSocket);
        });
        ParticleSystem smoke = van.GetComponentInChildren<ParticleSystem>(true);
        // Drives toward z 60, turns a right angle to x 60, then turns another right angle back to
        // z 120: two sharp turns.
        Transform route = Route(new Vector3(0, 0, 60), new Vector3(60, 0, 60), new Vector3(60, 0, 120));
        var drive = MovementBase.CreateVehicle(van);
        drive.direction = true; drive.looping = false; drive.horizontalOffset = 0; drive.deadzone = 12f;
        // Both thresholds are 0.
        drive.runDistanceThreshold = 0; drive.slowDownThreshold = 0;
        drive.SetWaypoints(route, new[] { 12f, 12f, 12f });
        van.SetMovement(drive);
        // No smoke before the van starts.
        Assert.False(smoke.emission.enabled);

        var clips = new HashSet<AudioClip>();
        bool smoked = false;
        // Every step records the AudioSource's current clip and whether smoke is emitting, until
        // the route is done or 20 s pass.
        Engine.RunUntil(() =>
        {
            clips.Add(van.aud.clip);
            smoked |= smoke.emission.enabled;
            return !drive.hasPath;
        }, 20f);

        Assert.False(drive.hasPath);
        // The van stops within 15 units of the last point, whose deadzone is 12.
        Assert.True(Flat(van.transform.position, route.GetChild(2).position) < 15f);
        Assert.Contains(audio.drivebyLarge, clips);
        Assert.Contains(audio.tireScreech, clips);
        Assert.True(smoked);

        // A new route replaces the old one's target and deadzones: it starts at its closest point.
        Transform next = Route(new Vector3(0, 0, 150), new Vector3(60, 0, 150));
        // The van is near (60, 0, 120). From there (60, 0, 150) is about 30 away and (0, 0, 150)
        // about 67, so child 1 is the closest.
        drive.SetWaypoints(next, new[] { 5f, 6f });
        Engine.Frame();
        Assert.Same(next.GetChild(1), drive.currentTarget);
        Assert.Equal(new[] { 5f, 6f }, drive.deadzones);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J61_MissionPatrolEndsAtItsLastWaypointOrLoops_TakingEachDeadzone(bool looping)
    {
        Ground();
        Player(new Vector3(0, 1, -20));
        // The test makes an ObjectiveArrow and gives each route point a MeshRenderer before it
        // patrols.
        Make<ObjectiveArrow>("Arrow");
        NPCController npc = Npc("Guard", new Vector3(0, 1, 0), n => n.enabled = false); // moved by the test's own calls
        Transform route = Route(new Vector3(0, 0, 10), new Vector3(10, 0, 10), new Vector3(10, 0, 20));
        foreach (Transform p in route) p.gameObject.AddComponent<MeshRenderer>();
        // The mission patrol is built directly rather than through a MovementBase factory.
        var patrol = new M03_AI_PatrolMovement { direction = true, looping = looping, horizontalOffset = 0 };
        // The first call with a single deadzone is overwritten by the next one; later reads must
        // give 3, 2, 4.
        patrol.SetWaypoints(route, new[] { 9f });
        patrol.SetWaypoints(route, new[] { 3f, 2f, 4f });
        var targets = new List<(int at, float deadzone)>();

        Assert.True(Engine.RunUntil(() =>
        {
            // Moves the NPC by one step per engine step, since its own update is off.
            patrol.Move(npc);
            // A target is recorded only when its sibling index changes, so each waypoint is listed
            // once per visit.
            if (patrol.currentTarget && (targets.Count == 0 || targets[^1].at != patrol.currentTarget.GetSiblingIndex()))
                targets.Add((patrol.currentTarget.GetSiblingIndex(), patrol.deadzone));
            // Stops when the path ends or after four targets, enough to see the loop back to 0.
            return !patrol.hasPath || targets.Count >= 4;
        }, 30f));
        Assert.Equal(looping ? new[] { 0, 1, 2, 0 } : new[] { 0, 1, 2 }, targets.Select(t => t.at));
        Assert.All(targets.Skip(1), t => Assert.Equal(new[] { 3f, 2f, 4f }[t.at], t.deadzone));
        // Only the looping patrol still has a path at the end.
        Assert.Equal(looping, patrol.hasPath);
    }

    // ---- J62 City population and pooling ----

    CityPopulationManager City(int count, Transform path, bool rare = false)
    {
        var prefab = new GameObject("CitizenPrefab");
        // The prefab is kept inactive, so its own NPCController never runs as a live citizen.
        prefab.SetActive(false);
        prefab.layer = LayerMask.NameToLayer("NPCs");
        prefab.AddComponent<Animator>();
        prefab.AddComponent<AudioSource>();
        prefab.AddComponent<NPCController>().GroundLayerCheck = LayerMask.NameToLayer("NPCs");
        var man = Make<CityPopulationManager>("Pop", m =>
        {
            m.SpawnCount = count;
            // One prefab and one route for every citizen.
            m.npcPrefabs = new[] { prefab };
            m.npcContainer = new GameObject("Citizens");
            m.pathParents = new[] { path };
        });
        return man;
    }

    static List<NPCController> Active(CityPopulationManager m) =>
        m.npcContainer.GetComponentsInChildren<NPCController>(true).Where(n => n.gameObject.activeSelf).ToList();

    [Fact]
    public void J62_PopulationSpawnsPooledCitizensOnRoutesUpToItsCount_ReturnsAndRespawns()
    {
        Ground();
        Player(new Vector3(0, 1, 0));
        Transform path = Route(new Vector3(0, 0, 20), new Vector3(20, 0, 20), new Vector3(40, 0, 20));
        CityPopulationManager regular = City(3, path);
        // A second manager of two shares the route and is marked rare in the tracker below.
        CityPopulationManager rare = City(2, path);
        var tracker = Make<CityPopManTracker>("Tracker", t => t.cityPopMans = new[]
        {
            new CityPopManTracker.PopTracker { popMan = regular, id = 0 },
            new CityPopManTracker.PopTracker { popMan = rare, id = 1, rare = true },
        });
        // The rare manager is blocked from spawning, so only regulars should show up.
        rare.canSpawn = false;

        // Citizens appear one at a time: within 3 s exactly one is active, and it stands within 2
        // units of its patrol's current target.
        Assert.True(Engine.RunUntil(() => Active(regular).Count == 1, 3f));
        NPCController first = Active(regular)[0];
        Assert.True(Flat(first.transform.position, Movement<AI_PatrolMovement>(first).currentTarget.position) < 2f);
        Engine.Run(10f);

        List<NPCController> citizens = Active(regular);
        Assert.Equal(3, citizens.Count);
        // The container holds exactly three children, so spawning reuses pooled citizens instead
        // of making more.
        Assert.Equal(3, regular.npcContainer.transform.childCount);
        foreach (NPCController c in citizens)
            Assert.Equal(path.Cast<Transform>(), Movement<AI_PatrolMovement>(c).waypoints);

        // Mission start takes them away, the results state brings the regulars back.
        regular.canSpawn = false;
        // Returning every manager's citizens through the tracker empties the regular pool.
        foreach (CityPopulationManager m in CityPopManTracker.instance.GetAll()) m.ReturnAllCitzens();
        Engine.Frame();
        Assert.Empty(Active(regular));

        // GetRegulars leaves out the manager tracked as rare.
        Assert.Equal(new[] { regular }, CityPopManTracker.instance.GetRegulars());
        regular.canSpawn = true;
        // A single SpawnCitizens call brings all three back at once, capped at SpawnCount, while
        // the rare pool stays empty.
        regular.SpawnCitizens(48);
        Assert.Equal(3, Active(regular).Count);
        Assert.Empty(Active(rare));
    }

    [Fact]
    public void J62_CitizenBeyondRangeGoesBackToThePool()
    {
        Ground();
        Player(new Vector3(0, 1, 0));
        // The route is 900 units from the dog.
        CityPopulationManager far = City(2, Route(new Vector3(900, 0, 0), new Vector3(920, 0, 0)));

        Engine.Run(5f);

        // After 5 s no citizen is active, yet the container still holds two.
        Assert.Empty(Active(far));
        Assert.Equal(2, far.npcContainer.transform.childCount);
    }

    [Fact]
    public void J62_PoolsHandOutAndTakeBack_EmptyGivesNull()
    {
        var prefab = new GameObject("Rock");
        // The pool holds two copies; a third request gets null.
        var pool = new ObjectPool(2, prefab);
        GameObject a = pool.GetNext(), b = pool.GetNext();
        Assert.True(a.activeSelf && b.activeSelf && a != b && a != prefab);
        Assert.Null(pool.GetNext());
        // Return deactivates the object and makes it the next one handed out.
        pool.Return(a);
        Assert.False(a.activeSelf);
        Assert.Same(a, pool.GetNext());

        // The runner pool takes the prefab first and the size second, the other way round from
        // ObjectPool.
        var runner = new RunnerObjectPool(prefab, 1);
        GameObject r = runner.TakeFromPool();
        Assert.True(r.activeSelf);
        Assert.Null(runner.TakeFromPool());
        // The Return call below takes this MonoBehaviour as its host.
        var host = Make<CityPopManTracker>("Host");
        bool done = false;
        // Returns r after 1 s: it is still active at 0.5 s, inactive by 1.1 s, the callback has
        // run, and r can be taken again.
        runner.Return(host, r, 1f, () => done = true);
        Engine.Run(0.5f);
        Assert.True(r.activeSelf);
        Engine.Run(0.6f);
        Assert.False(r.activeSelf);
        Assert.True(done);
        Assert.Same(r, runner.TakeFromPool());
    }

    [Fact]
    public void J62_PoolMemberGoesBackOnlyWhenBothOutOfRangeAndOutOfView()
    {
        Player(new Vector3(0, 1, 0));
        Cam(); // at the origin, looking along +z
        var pool = new ObjectPool(1, new GameObject("Bench"));
        // The bench gets a PoolMember pointing back at its own pool, so it can return itself.
        GameObject bench = pool.GetNext();
        bench.transform.position = new Vector3(0, 1, -30); // behind the camera, near the player
        bench.AddComponent<PoolMember>().pool = pool;
        Engine.Run(0.5f);
        // Behind the camera but only 30 from the dog, so it stays out.
        Assert.True(bench.activeSelf);

        // Now 400 away and still behind the camera, so it must be back in the pool after a single
        // frame.
        bench.transform.position = new Vector3(0, 1, -400);
        Engine.Frame();
        Assert.False(bench.activeSelf);
        Assert.Same(bench, pool.GetNext());
    }

    // ---- J63 Traffic ----

    NPCController Van(Vector3 at, float z)
    {
        // Speed 10 on a one-point route straight ahead along its own x.
        NPCController van = Npc("Van", at, n => n.Speed.SetBaseValue(10f));
        var drive = MovementBase.CreatePatrol();
        drive.horizontalOffset = 0;
        // stuckTimeOut is set to -1.
        drive.stuckTimeOut = -1;
        drive.SetWaypoint(Route(new Vector3(at.x, 0, z)).GetChild(0));
        van.SetMovement(drive);
        return van;
    }

    /// <summary>A van with its stop trigger ahead, past the trigger's first 5 s, held up by a walker stepped in front.</summary>
    NPCController HeldUpVan(out NPCController walker)
    {
        Ground();
        Player(new Vector3(50, 1, 0));
        NPCController van = Van(new Vector3(0, 1, 0), 400);
        // The stop box is 4 units ahead and 4 long, so it reaches from 2 to 6 units in front of
        // the van.
        Trigger<NPC_VehicleStopTrigger>("Stop", van.transform, new Vector3(0, 0, 4), new Vector3(3, 2, 4), t => t.vehicle = van);
        // The walker waits 30 units to the side until it is needed.
        walker = Npc("Walker", new Vector3(30, 1, 0));
        Engine.Run(5.5f); // the stop trigger lets the vehicle through its first 5 s

        // Placed 8 units ahead, just past the box, so the moving van runs into it.
        walker.transform.position = van.transform.position + new Vector3(0, 0, 8);
        Engine.Run(1f);
        // The van is stopped before the helper returns.
        Assert.False(van.canMove);
        return van;
    }

    [Fact]
    public void J63_VehicleStopsForAPedestrianAndGoesOnWhenTheyLeave()
    {
        NPCController van = HeldUpVan(out NPCController walker);
        // A second pedestrian is kept 30 units away on the other side for the later check.
        NPCController second = Npc("Second", new Vector3(-30, 1, 0));
        float z = van.transform.position.z;
        Engine.Run(1f);
        // The van moves less than 0.1 units in the held second.
        Assert.True(van.transform.position.z - z < 0.1f);

        // Moving the walker out of the box lets the van go within half a second.
        walker.transform.position = new Vector3(30, 1, 0);
        Engine.Run(0.5f);
        Assert.True(van.canMove);

        // A pedestrian met later is stopped for too: leaving ended the wait.
        Engine.Run(7f);
        // Six units ahead is inside the stop box.
        second.transform.position = van.transform.position + new Vector3(0, 0, 6);
        Engine.Run(0.5f);
        Assert.False(van.canMove);
    }

    [Fact]
    public void J63_VehicleHeldUpGoesOnAfterEightSeconds()
    {
        NPCController van = HeldUpVan(out _);
        // The walker stays put. One second of waiting passed in HeldUpVan and 6.5 more makes 7.5
        // s, under eight, so the van is still held. One more second passes eight and it goes.
        Engine.Run(6.5f);
        Assert.False(van.canMove);
        Engine.Run(1f);
        Assert.True(van.canMove);
    }

    [Theory]
    [InlineData(10f, true)]
    [InlineData(0f, false)]
    public void J63_MovingVehicleKnocksThePlayerOver(float vanSpeed, bool knocked)
    {
        Ground();
        Audio();
        // The dog stands 12 units ahead on the van's route.
        PlayerController dog = Player(new Vector3(0, 1, 12));
        NPCController van = Npc("Van", new Vector3(0, 1, 0), n => n.Speed.SetBaseValue(vanSpeed));
        var drive = MovementBase.CreatePatrol();
        drive.horizontalOffset = 0;
        drive.SetWaypoint(Route(new Vector3(0, 0, 400)).GetChild(0));
        van.SetMovement(drive);
        // The hit box is 2 units ahead, so a van at speed 10 reaches the dog well within the 3 s,
        // and a van at speed 0 never does.
        Trigger<NPC_PlayerHitTrigger>("Hit", van.transform, new Vector3(0, 0, 2), new Vector3(3, 2, 2), t => t.vehicle = van);
        float health = dog.Health.currentValue;

        Engine.Run(3f);

        Assert.Equal(knocked, dog.hit);
        // A hit costs exactly one health and sets one of the two TakeDamage animator bools.
        Assert.Equal(knocked ? health - 1 : health, dog.Health.currentValue);
        Assert.Equal(knocked, dog.anim.GetBool("TakeDamageR") || dog.anim.GetBool("TakeDamageL"));
        if (knocked)
        {
            // After knocking the dog over the van stops, and within 5 s it can move again.
            Assert.False(van.canMove);
            Engine.Run(5f);
            Assert.True(van.canMove);
        }
    }

    [Fact]
    public void J63_PlatformCarriesThePlayerStandingOnIt()
    {
        Ground();
        // The dog starts at y 4.5, the top of the roof box (bus at 1, box centre 2.5 above it, 2
        // high).
        PlayerController dog = Player(new Vector3(0, 4.5f, 0));
        NPCController bus = Van(new Vector3(0, 1, 0), 400);
        Trigger<NPC_ReparentTrigger>("Roof", bus.transform, new Vector3(0, 2.5f, 0), new Vector3(4, 2, 6), t => t.vehicle = bus);
        float busZ = bus.transform.position.z;

        Engine.Run(2f);

        float moved = bus.transform.position.z - busZ;
        Assert.True(moved > 5f);
        // The dog started at z 0, so its z must match the bus's travel to within half a unit.
        Assert.Equal(moved, dog.transform.position.z, 0.5f);
    }

    [Fact]
    public void J63_TurningPlatformCarriesThePlayerRoundItsPivot()
    {
        Ground();
        // The dog stands 2 units ahead of the pivot, on the bus's local z axis.
        PlayerController dog = Player(new Vector3(0, 4.5f, 2));
        NPCController bus = Npc("Bus", new Vector3(0, 1, 0));
        bus.SetMovement(MovementBase.CreateIdle());
        Trigger<NPC_ReparentTrigger>("Roof", bus.transform, new Vector3(0, 2.5f, 0), new Vector3(4, 2, 6), t => t.vehicle = bus);
        Engine.Frame();

        // The bus is turned by hand one degree per frame up to 30.
        for (int i = 1; i <= 30; i++) { bus.transform.rotation = Quaternion.Euler(0, i, 0); Engine.Frame(); }

        // Read back in bus space, the dog must still sit near local (0, 2). A dog left behind at
        // world (0, 2) would read about x = -1, z = 1.73 after 30 degrees.
        Vector3 onBus = bus.transform.InverseTransformPoint(dog.transform.position);
        Assert.Equal(0f, onBus.x, 0.2f);
        Assert.Equal(2f, onBus.z, 0.2f);
    }

    // ---- J64 NPC reactions ----

    [Fact]
    public void J64_NpcSitsOnAFreeBenchSeatAndGetsUpAgain()
    {
        Ground();
        Player(new Vector3(0, 1, -50));
        // Two seats, one unit either side of x 0 at z 12, inside the bench box centred at z 10.
        Transform seat0 = Route(new Vector3(-1, 0.5f, 12)).GetChild(0), seat1 = Route(new Vector3(1, 0.5f, 12)).GetChild(0);
        var bench = Trigger<BenchSitTrigger>("Bench", null, new Vector3(0, 1, 10), new Vector3(6, 2, 6), b =>
        {
            // SitChance 1 means the NPC always sits; TimeToSit is 3 s.
            b.seat0 = seat0; b.seat1 = seat1; b.SitChance = 1f; b.TimeToSit = 3f;
        });
        NPCController npc = Npc("Walker", new Vector3(0, 1, 0));
        var walk = MovementBase.CreatePatrol();
        walk.horizontalOffset = 0;
        walk.SetWaypoint(Route(new Vector3(0, 0, 60)).GetChild(0));
        npc.SetMovement(walk);

        Assert.True(Engine.RunUntil(() => npc.anim.GetBool("OnBusPed"), 6f));
        // Takes the seat the NPC is horizontally on, and checks it sits one unit above that seat.
        Vector3 seat = (Flat(npc.transform.position, seat0.position) < 0.3f ? seat0.position : seat1.position) + Vector3.up;
        Assert.True(Vector3.Distance(seat, npc.transform.position) < 0.3f);
        Vector3 sitting = npc.transform.position;
        Engine.Run(1f);
        Assert.Equal(sitting, npc.transform.position);

        // About 3.5 s of sitting in all passes TimeToSit, so the NPC is up again with its own
        // patrol back in place.
        Engine.Run(2.5f);
        Assert.False(npc.anim.GetBool("OnBusPed"));
        Assert.Same(walk, npc.movement);
    }

    [Theory]
    [InlineData(3f, 0f, "HitRight")]
    [InlineData(-3f, 0f, "HitLeft")]
    [InlineData(0f, -3f, "HitKnockDown")]
    public void J64_AttackStaggersTheNpcToTheSideHitFrom(float x, float z, string reaction)
    {
        Ground();
        Audio();
        InputController hud = Hud();
        // The dog stands 3 units to the right, 3 to the left or 3 behind the passer.
        Player(new Vector3(x, 1, z));
        NPCController npc = Npc("Passer", new Vector3(0, 1, 0));
        // Two frames before attacking.
        Engine.Frame(); Engine.Frame();

        hud.Attack();
        // The reaction bool is still off at 0.4 s, on by 0.6 s and off again by 1.1 s.
        Engine.Run(0.4f);
        Assert.False(npc.anim.GetBool(reaction));
        Engine.Run(0.2f);
        Assert.True(npc.anim.GetBool(reaction));
        Engine.Run(0.5f);
        Assert.False(npc.anim.GetBool(reaction));
    }

    [Theory]
    [InlineData(0, 0, true)]
    [InlineData(0, 21, false)]
    [InlineData(1, 0, false)]
    [InlineData(1, 21, true)]
    public void J64_RollGetsTheDogPettedByTheRightNpc(int dogId, int npcId, bool petted)
    {
        Ground();
        Audio();
        InputController hud = Hud();
        PlayerController dog = Player(new Vector3(0, 1, 0), dogId);
        dog.anim.Play("idle", 0);
        // The NPC gets its ID and an NPC_IKAddon, 4 units in front of the dog.
        NPCController npc = Npc("Petter", new Vector3(0, 1, 4), n => { Id(n, npcId); n.gameObject.AddComponent<NPC_IKAddon>(); });
        var stand = MovementBase.CreateIdle();
        npc.SetMovement(stand);
        // The NPC starts unable to move; only petting gives movement back, as the last assert
        // checks.
        npc.canMove = false;
        // Score starts at 100 so a pet shows as 105.
        GMRewrite.SetScore(100);
        Engine.Frame(); Engine.Frame();

        hud.Roll();
        Engine.Run(3f);
        Assert.Equal(petted, npc.anim.GetBool("PetDog"));
        // With no pet the distance stays 4. A pet leaves dog 1 about 3.5 away and dog 0 about 6.5,
        // within one unit.
        Assert.Equal(!petted ? 4f : dogId == 1 ? 3.5f : 6.5f, Flat(npc.transform.position, dog.transform.position), 1);
        Engine.Run(6f);

        Assert.Equal(petted ? 105 : 100, GMRewrite.GetScore());
        Assert.False(npc.anim.GetBool("PetDog"));
        Assert.True(dog.canMove);
        Assert.Same(stand, npc.movement);
        Assert.Equal(petted, npc.canMove);
    }

    [Fact]
    public void J64_SweepTriggerKnocksThePlayerOverOnce()
    {
        Ground();
        Audio();
        PlayerController dog = Player(new Vector3(0, 1, -30));
        // The tag matches TagToDetect below, so the dog sets off the trigger.
        dog.gameObject.tag = "Player";
        NPCController sweeper = Npc("Sweeper", new Vector3(0, 1, 0));
        // The box is 2 ahead of the sweeper and 4 wide, covering local x from -2 to 2 and z from 0
        // to 4.
        Trigger<ActionOnTriggerEnter>("Sweep", sweeper.transform, new Vector3(0, 0, 2), new Vector3(4, 2, 4), t =>
        {
            t.TagToDetect = "Player";
            t.DetectedEvent = new UnityEngine.Events.UnityEvent();
            t.DetectedEvent.AddListener(() => t.SweepAttack(sweeper));
        });
        // One frame so the trigger is running before the dog steps into it.
        Engine.Frame();
        // (1, 1, 3) is inside the sweep box.
        dog.transform.position = new Vector3(1, 1, 3);

        Engine.Run(0.5f);
        Assert.True(dog.hit);
        Assert.True(sweeper.anim.GetBool("SweepAttack"));
        Assert.Equal(dog.Health.maxValue - 1, dog.Health.currentValue);
        // The sweeper turns to face the dog along (1, 0, 3).
        Assert.Equal(0f, Vector3.Angle(sweeper.transform.forward, new Vector3(1, 0, 3)), 1);

        // The dog leaves and comes back while the first sweep is still playing. It must lose no
        // more health, and by the end the animation bool is cleared.
        dog.transform.position = new Vector3(0, 1, -30);
        Engine.Run(1f);
        dog.transform.position = new Vector3(1, 1, 3);
        Engine.Run(4f);
        Assert.Equal(dog.Health.maxValue - 1, dog.Health.currentValue); // no sweep while the first plays
        Assert.False(sweeper.anim.GetBool("SweepAttack"));
    }

    // ---- J65 Hotdog vendor and frisbee ----

    [Fact]
    public void J65_VendorThrowsAtHisRateNearHim_ACatchScores()
    {
        Ground();
        InputController hud = Hud();
        CameraRewrite cam = Cam();
        PlayerController dog = Player(new Vector3(0, 1, -20));
        var hotdog = new GameObject("Hotdog");
        // The hotdog template is inactive, tagged Catchable and given a half-unit collider.
        hotdog.SetActive(false);
        hotdog.tag = "Catchable";
        hotdog.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        NPCController seller = Npc("Vendor", new Vector3(0, 1, 6), n =>
        {
            n.HandSocket = new GameObject("Hand").transform;
            n.HandSocket.SetParent(n.transform);
            n.HandSocket.localPosition = Vector3.up;
            // Special interactions are turned off on the vendor NPC.
            n.allowSpecialInteractions = false;
        });
        var vendor = Make<NPC_HotdogVendor>("Cart", v => { v.VendorNPC = seller; v.HotdogPrefab = hotdog; v.throwRate = 4f; });
        // The zone spans z from -2 to 8, so the dog at z -20 is outside it and the vendor cannot
        // throw.
        Trigger<NPC_HotdogVendorTrigger>("Zone", null, new Vector3(0, 1, 3), new Vector3(10, 4, 10), t => t.vendor = vendor);
        GMRewrite.SetScore(0);
        Engine.Run(5f);
        Assert.False(vendor.canThrow);

        // The dog steps into the zone at the origin.
        dog.transform.position = new Vector3(0, 1, 0);
        cam.transform.position = new Vector3(0, 5, 1.5f); // the dog's eyes in first person
        float start = Time.time;
        Engine.Frame();
        Assert.True(vendor.canThrow);
        // The Catch button shows as soon as throwing is allowed.
        Assert.True(hud.CatchButton.gameObject.activeSelf);

        // Finds an active object whose name starts with "Hotdog". The inactive template never
        // matches.
        Func<GameObject> flying = () => GameObject.FindObjectsOfType<BoxCollider>().Select(b => b.gameObject).FirstOrDefault(g => g.name.StartsWith("Hotdog") && g.activeSelf);
        Assert.True(Engine.RunUntil(() => flying() != null, 6f));
        Assert.Equal(4.75f, Time.time - start, 0.1f);
        // The seller stands still once a hotdog is flying.
        Assert.False(seller.canMove);

        // Catch is pressed every step until the dog holds the hotdog.
        Assert.True(Engine.RunUntil(() => { hud.FPCatch(); return dog.catchObject; }, 6f));
        Engine.Run(1.5f);
        // A catch scores 10, and the hotdog is gone from the dog within 1.5 s.
        Assert.Equal(10, GMRewrite.GetScore());
        Assert.False(dog.catchObject);

        // Leaving the zone turns throwing off and brings Jump back.
        dog.transform.position = new Vector3(0, 1, -20);
        Engine.Frame();
        Assert.False(vendor.canThrow);
        Assert.True(hud.JumpButton.gameObject.activeSelf);
    }

    [Fact]
    public void J65_FrisbeeFliesBetweenTheTwoThrowers()
    {
        Ground();
        Player(new Vector3(0, 1, -50));
        Func<string, Vector3, NPCController> thrower = (name, at) => Npc(name, at, n =>
        {
            n.HandSocket = new GameObject("Hand").transform;
            n.HandSocket.SetParent(n.transform);
            n.HandSocket.localPosition = Vector3.up;
            // Each thrower's hand has a child "Held"; whether it is active shows that thrower has
            // the disc.
            new GameObject("Held").transform.SetParent(n.HandSocket);
        });
        NPCController a = thrower("A", new Vector3(0, 1, 0)), b = thrower("B", new Vector3(0, 1, 20));
        var disc = new GameObject("Frisbee");
        disc.SetActive(false);
        // A is Opponent and B is Player. The disc starts inactive and loopSpacing is 4.
        Make<NPC_FrisbeeToss>("Toss", f => { f.Opponent = a; f.Player = b; f.frisbee = disc; f.loopSpacing = 4f; });

        Assert.True(Engine.RunUntil(() => disc.activeSelf, 3f));
        // While the disc flies, neither hand shows it.
        Assert.False(a.HandSocket.GetChild(0).gameObject.activeSelf || b.HandSocket.GetChild(0).gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => !disc.activeSelf, 3f));
        // The first throw goes from B to A: the disc ends within a unit of A's hand, A's held disc
        // shows and A's Tagging bool is off.
        Assert.True(Vector3.Distance(disc.transform.position, a.HandSocket.position) < 1f); // B threw to A
        Assert.True(a.HandSocket.GetChild(0).gameObject.activeSelf);
        Assert.False(a.anim.GetBool("Tagging"));

        // The next throw starts within 5 s and ends at B's hand.
        Assert.True(Engine.RunUntil(() => disc.activeSelf, 5f));
        Assert.True(Engine.RunUntil(() => !disc.activeSelf, 3f));
        Assert.True(Vector3.Distance(disc.transform.position, b.HandSocket.position) < 1f); // and A back to B
        Assert.True(b.HandSocket.GetChild(0).gameObject.activeSelf);
    }
}
