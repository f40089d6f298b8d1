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
        g.transform.position = new Vector3(0, -0.5f, 0);
    }

    protected static AudMgr Audio() => Make<AudMgr>("AudMgr", a =>
    {
        a.SFXSource = a.gameObject.AddComponent<AudioSource>();
        a.tireScreech = new AudioClip(); a.drivebyLarge = new AudioClip();
        a.getHit = new AudioClip(); a.jumpAttack = new AudioClip();
    });

    protected static PlayerController Player(Vector3 at, int id = 0)
    {
        var p = Make<PlayerController>("Dog", d =>
        {
            d.gameObject.AddComponent<Animator>();
            d.gameObject.AddComponent<AudioSource>();
            d.sniff = new GameObject("Sniff");
            d.digParticles = new GameObject("Dig").AddComponent<ParticleSystem>();
            d.LeftHeadIKTarget = new GameObject("L").transform;
            d.RightHeadIKTarget = new GameObject("R").transform;
            d.LeftHeadIKTarget.SetParent(d.transform); d.RightHeadIKTarget.SetParent(d.transform);
            d.gameObject.layer = LayerMask.NameToLayer("Player");
            d.transform.position = at;
            typeof(Entity).GetField("characterID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(d, id);
        });
        GMRewrite.currentCharacter = p;
        GMRewrite.currentMission = null;
        GMRewrite.canChangeControl = true;
        GMRewrite._controlMethod = 0;
        return p;
    }

    protected static NPCController Npc(string name, Vector3 at, Action<NPCController> setup = null) =>
        Make<NPCController>(name, n =>
        {
            n.gameObject.AddComponent<Animator>();
            n.gameObject.AddComponent<AudioSource>();
            n.gameObject.layer = LayerMask.NameToLayer("NPCs");
            n.transform.position = at;
            setup?.Invoke(n);
        });

    protected static Transform Route(params Vector3[] points)
    {
        var parent = new GameObject("Route").transform;
        foreach (Vector3 p in points)
        {
            var c = new GameObject("P").transform;
            c.SetParent(parent);
            c.position = p;
        }
        return parent;
    }

    static Button Btn(string name, bool on)
    {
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
        h.SoundSprites = new Sprite[4]; h.MusicSprites = new Sprite[4];
        h.crosshair = Img("Cross"); h.HealthBar = Img("HB"); h.HealthLostBar = Img("HL"); h.StaminaBar = Img("SB");
        h.Score = new GameObject("Score").AddComponent<Text>();
        var pad = new GameObject("Pad", typeof(RectTransform));
        pad.transform.SetParent(new GameObject("Base", typeof(RectTransform)).transform);
        h.Joystick = pad.AddComponent<Joystick>();
    });

    protected static CameraRewrite Cam() => Make<CameraRewrite>("Cam", c => c.gameObject.AddComponent<Camera>());

    static T Movement<T>(Entity e) where T : MovementBase => Assert.IsType<T>(e.movement);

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
        Transform anchor = new GameObject("Anchor").transform;
        Transform track = Route(new Vector3(0, 0, 10), new Vector3(10, 0, 10));
        NPCController npc = Npc("Citizen", new Vector3(0, 1, 0), n =>
        {
            var init = n.gameObject.AddComponent<NPC_InitialBase>();
            init.mode = mode;
            init.target = mode == NPCMovement.Patrol ? null : anchor;
            init.track = track;
            init.boolValues = new[] { false, false, true, false };
            init.floatValues = new[] { 400f, 6f, 2f, 1f, 0.5f, 4f };
        });

        Engine.Run(0.1f);

        Assert.Null(npc.GetComponent<NPC_InitialBase>());
        switch (mode)
        {
            case NPCMovement.Idle:
                Assert.False(Movement<AI_IdleMovement>(npc).gravity);
                break;
            case NPCMovement.Wander:
                var w = Movement<AI_WanderMovement>(npc);
                Assert.Same(anchor, w.waypoint);
                Assert.Equal(new[] { 400f, 6f, 2f, 1f, 0.5f, 4f }, new[] { w.runDistanceThreshold, w.slowDownThreshold, w.deadzone, w.baseWaitTime, w.additionalRandomWaitTime, w.radius });
                break;
            case NPCMovement.Patrol:
                var p = Movement<AI_PatrolMovement>(npc);
                Assert.Equal(track.Cast<Transform>(), p.waypoints);
                Assert.False(p.looping);
                Assert.True(p.slowDownClose);
                Assert.Equal(0.5f, p.horizontalOffset);
                Assert.Same(track.GetChild(1), p.currentTarget); // direction false starts at the far end
                break;
        }
    }

    [Theory]
    [InlineData(100f, false, true)]
    [InlineData(300f, false, false)]
    [InlineData(300f, true, true)]
    public void J60_FarNpcIsNotUpdatedUnlessKeptActive_AnimatorSpeedFollows(float playerDistance, bool keepActive, bool moves)
    {
        Ground();
        Player(new Vector3(playerDistance, 1, 0));
        NPCController npc = Npc("Walker", new Vector3(0, 1, 0), n => n.activeWhenFarAway = keepActive);
        var patrol = MovementBase.CreatePatrol();
        patrol.horizontalOffset = 0;
        patrol.SetWaypoint(Route(new Vector3(0, 0, 40)).GetChild(0));
        npc.SetMovement(patrol);

        Engine.Run(1f);

        Assert.Equal(moves, npc.transform.position.z > 3f);
        Assert.Equal(moves ? 1f : 0f, npc.anim.GetFloat("Speed"));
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
        patrol.SetWaypoints(route, true);
        var reached = new List<int>();
        patrol.actionOnIndex = i => reached.Add(i);
        npc.SetMovement(patrol);

        Engine.RunUntil(() => reached.Count >= expected.Length, 20f);
        Engine.Run(3f);

        Assert.Equal(expected, reached.Take(expected.Length));
        if (!looping)
        {
            Assert.Equal(3, reached.Count);
            Assert.False(patrol.hasPath);
            Assert.True(Flat(npc.transform.position, route.GetChild(2).position) < 4f);
        }
    }

    [Fact]
    public void J61_WanderStaysWithinItsRadiusOfTheAnchor()
    {
        UnityEngine.Random.InitState(8);
        Ground();
        Player(new Vector3(0, 1, -20));
        var anchors = new List<Transform>();
        var npcs = new List<NPCController>();
        for (int k = 0; k < 4; k++)
        {
            Transform anchor = Route(new Vector3(30 * k, 0, 30)).GetChild(0);
            anchors.Add(anchor);
            npcs.Add(Npc("Stroller", anchor.position + Vector3.up, n =>
            {
                var init = n.gameObject.AddComponent<NPC_InitialBase>();
                init.mode = NPCMovement.Wander;
                init.target = anchor;
                init.floatValues = new[] { 500f, 15f, 0.5f, 0.2f, 0.2f, 3f };
            }));
        }
        Engine.Frame(); Engine.Frame();
        var points = new int[4];
        for (int k = 0; k < 4; k++) { int n = k; Movement<AI_WanderMovement>(npcs[k]).actionOnPoint.AddListener(() => points[n]++); }

        float farthest = 0;
        for (int i = 0; i < 1200; i++)
        {
            Engine.Frame();
            for (int k = 0; k < 4; k++) farthest = Math.Max(farthest, Flat(npcs[k].transform.position, anchors[k].position));
        }

        Assert.All(points, p => Assert.True(p >= 1));
        Assert.True(farthest <= 3.5f, "went " + farthest + " from the anchor");
    }

    [Fact]
    public void J61_IdleSlowsToAStop()
    {
        Ground();
        Player(new Vector3(0, 1, -20));
        NPCController npc = Npc("Stopper", new Vector3(0, 1, 0));
        npc.Speed.currentValue = 8f;
        npc.SetMovement(MovementBase.CreateIdle());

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
            n.Speed.SetBaseValue(40f);
            n.Agility.SetBaseValue(360f);
            n.HandSocket = new GameObject("Socket").transform;
            n.HandSocket.SetParent(n.transform);
            new GameObject("Smoke").AddComponent<ParticleSystem>().transform.SetParent(n.HandSocket);
        });
        ParticleSystem smoke = van.GetComponentInChildren<ParticleSystem>(true);
        Transform route = Route(new Vector3(0, 0, 60), new Vector3(60, 0, 60), new Vector3(60, 0, 120));
        var drive = MovementBase.CreateVehicle(van);
        drive.direction = true; drive.looping = false; drive.horizontalOffset = 0; drive.deadzone = 12f;
        drive.runDistanceThreshold = 0; drive.slowDownThreshold = 0;
        drive.SetWaypoints(route, new[] { 12f, 12f, 12f });
        van.SetMovement(drive);
        Assert.False(smoke.emission.enabled);

        var clips = new HashSet<AudioClip>();
        bool smoked = false;
        Engine.RunUntil(() =>
        {
            clips.Add(van.aud.clip);
            smoked |= smoke.emission.enabled;
            return !drive.hasPath;
        }, 20f);

        Assert.False(drive.hasPath);
        Assert.True(Flat(van.transform.position, route.GetChild(2).position) < 15f);
        Assert.Contains(audio.drivebyLarge, clips);
        Assert.Contains(audio.tireScreech, clips);
        Assert.True(smoked);
    }

    // ---- J62 City population and pooling ----

    CityPopulationManager City(int count, Transform path, bool rare = false)
    {
        var prefab = new GameObject("CitizenPrefab");
        prefab.SetActive(false);
        prefab.layer = LayerMask.NameToLayer("NPCs");
        prefab.AddComponent<Animator>();
        prefab.AddComponent<AudioSource>();
        prefab.AddComponent<NPCController>().GroundLayerCheck = LayerMask.NameToLayer("NPCs");
        var man = Make<CityPopulationManager>("Pop", m =>
        {
            m.SpawnCount = count;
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
        CityPopulationManager rare = City(2, path);
        var tracker = Make<CityPopManTracker>("Tracker", t => t.cityPopMans = new[]
        {
            new CityPopManTracker.PopTracker { popMan = regular, id = 0 },
            new CityPopManTracker.PopTracker { popMan = rare, id = 1, rare = true },
        });
        rare.canSpawn = false;

        Assert.True(Engine.RunUntil(() => Active(regular).Count == 1, 3f));
        NPCController first = Active(regular)[0];
        Assert.True(Flat(first.transform.position, Movement<AI_PatrolMovement>(first).currentTarget.position) < 2f);
        Engine.Run(10f);

        List<NPCController> citizens = Active(regular);
        Assert.Equal(3, citizens.Count);
        Assert.Equal(3, regular.npcContainer.transform.childCount);
        foreach (NPCController c in citizens)
            Assert.Equal(path.Cast<Transform>(), Movement<AI_PatrolMovement>(c).waypoints);

        // Mission start takes them away, the results state brings the regulars back.
        regular.canSpawn = false;
        foreach (CityPopulationManager m in CityPopManTracker.instance.GetAll()) m.ReturnAllCitzens();
        Engine.Frame();
        Assert.Empty(Active(regular));

        Assert.Equal(new[] { regular }, CityPopManTracker.instance.GetRegulars());
        regular.canSpawn = true;
        regular.SpawnCitizens(48);
        Assert.Equal(3, Active(regular).Count);
        Assert.Empty(Active(rare));
    }

    [Fact]
    public void J62_CitizenBeyondRangeGoesBackToThePool()
    {
        Ground();
        Player(new Vector3(0, 1, 0));
        CityPopulationManager far = City(2, Route(new Vector3(900, 0, 0), new Vector3(920, 0, 0)));

        Engine.Run(5f);

        Assert.Empty(Active(far));
        Assert.Equal(2, far.npcContainer.transform.childCount);
    }

    [Fact]
    public void J62_PoolsHandOutAndTakeBack_EmptyGivesNull()
    {
        var prefab = new GameObject("Rock");
        var pool = new ObjectPool(2, prefab);
        GameObject a = pool.GetNext(), b = pool.GetNext();
        Assert.True(a.activeSelf && b.activeSelf && a != b && a != prefab);
        Assert.Null(pool.GetNext());
        pool.Return(a);
        Assert.False(a.activeSelf);
        Assert.Same(a, pool.GetNext());

        var runner = new RunnerObjectPool(prefab, 1);
        GameObject r = runner.TakeFromPool();
        Assert.True(r.activeSelf);
        Assert.Null(runner.TakeFromPool());
        var host = Make<CityPopManTracker>("Host");
        bool done = false;
        runner.Return(host, r, 1f, () => done = true);
        Engine.Run(0.5f);
        Assert.True(r.activeSelf);
        Engine.Run(0.6f);
        Assert.False(r.activeSelf);
        Assert.True(done);
        Assert.Same(r, runner.TakeFromPool());
    }
}
