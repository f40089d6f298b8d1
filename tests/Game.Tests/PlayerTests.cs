/*
 * Builds a small free-roam scene with ground, an audio manager, the player dog, a follow camera
 * and a HUD with a joystick, then drives the dog through the pad and the HUD buttons. Each test
 * checks the dog's movement, animator flags, health, respawn and mission outcome. PlayerScene's
 * constructor first resets static game-manager state and singleton references, then creates the
 * objects through Make and advances one frame before any test body runs. Tests step time with
 * Engine.Run, Engine.Frame and RunUntil. Drag and Release press the pad at its centre and move the
 * finger. Death adds the fader and death tracker, which must exist before time advances in the
 * health tests.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The free-roam scene's player part: ground, audio, the dog, the main camera, the HUD
/// with its joystick. Shared by PlayerTests and CameraTests.</summary>
public abstract class PlayerScene : World
{
    /// <summary>
    /// Handles to the scene's objects, shared with derived tests for input and assertions.
    /// </summary>
    protected PlayerController dog;
    protected CameraRewrite cam;
    protected InputController hud;
    protected Joystick stick;
    /// <summary>
    /// Static, so it is looked up once per type. The camera's collision mask sets only this layer's
    /// bit; for example, layer 8 gives 1 &lt;&lt; 8 = 256.
    /// </summary>
    protected static readonly int wallLayer = LayerMask.NameToLayer("Walls");

    protected PlayerScene()
    {
        // These are statics, so values left by an earlier test would carry over. Resetting them
        // before anything is built keeps results independent of test order.
        GMRewrite.currentCharacter = null; GMRewrite.availableCharacters = null;
        GMRewrite._controlMethod = GMRewrite._previousMethod = 0;
        GMRewrite.canChangeControl = true; GMRewrite.currentMission = null; GMRewrite.paused = false;
        GMRewrite.tutorialStaminaLost = GMRewrite.tutorialHealthLost = true;
        GMRewrite.SetCurrentCharacterID(0);
        // Singleton references are cleared so none from an earlier test's scene remains when the
        // new components below are made.
        CameraRewrite.instance = null; InputController.instance = null; DeathTracker.instance = null;
        Fader._instance = null; Fader.status = Fader.FaderStatus.NONE; ObjectiveArrow._instance = null;
        Minimap2ElectricBoogaloo.instance = null; MinimapOpponentIcon.instance = null;
        // No accelerometer tilt and no mouse button held, so the only movement input is what the
        // tests inject.
        Input.SetAcceleration(Vector3.zero); Input.SetMouseButton(0, false);
        // Scaled time runs at full rate for the durations passed to Engine.Run.
        Time.timeScale = 1f;

        // A 500 by 500 slab, one unit thick, centred at y = -0.5, so its top face lies exactly at
        // y = 0.
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(500, 1, 500));
        Make<AudMgr>("Audio", a =>
        {
            // Three separate sources; tests later compare SFXSource.clip to see which effect
            // played.
            a.SFXSource = a.gameObject.AddComponent<AudioSource>();
            a.BGMSource = a.gameObject.AddComponent<AudioSource>();
            a.UISource = a.gameObject.AddComponent<AudioSource>();
            a.mixer = new UnityEngine.Audio.AudioMixer();
        });
        dog = Make<PlayerController>("Dog", p =>
        {
            p.gameObject.AddComponent<Animator>().Play("idle", 0);
            p.gameObject.AddComponent<AudioSource>();
            p.sniff = new GameObject("Sniff");
            p.sniff.transform.SetParent(p.transform);
            p.digParticles = new GameObject("DigParticles").AddComponent<ParticleSystem>();
            // Starts one unit above the ground's top face; the hit test expects the dog to be back
            // at exactly this point.
            p.transform.position = new Vector3(0, 1, 0);
        });
        // The dog is registered as the only available character and as the current one.
        GMRewrite.availableCharacters = new Entity[] { dog };
        GMRewrite.currentCharacter = dog;
        cam = Make<CameraRewrite>("Main Camera", c =>
        {
            c.gameObject.AddComponent<Camera>();
            c.target = dog.transform;
            c.distanceUp = 1f; c.distanceAway = 5f;
            // The camera is blocked only by the Walls layer, not by the default-layer ground or
            // boxes.
            c.collidesWith = 1 << wallLayer;
            // Maps 0 to 0 and 1 to 1 linearly.
            c.tiltModeValueCurve = AnimationCurve.Linear(0, 0, 1, 1);
            // Speed-line particles start inactive.
            c.dashParts = new GameObject("SpeedLines").AddComponent<ParticleSystem>();
            c.dashParts.gameObject.SetActive(false);
        });
        var padBase = new GameObject("JoystickBase").AddComponent<RectTransform>();
        // The base is 200 by 200. Drags of 100 units read as full deflection, and longer drags are
        // clamped, so 150 gives 1.
        padBase.sizeDelta = new Vector2(200, 200);
        stick = Make<Joystick>("Pad", j => { j.gameObject.AddComponent<RectTransform>(); j.transform.SetParent(padBase); });
        hud = Make<InputController>("HUD", i =>
        {
            i.crosshair = Img("Crosshair"); i.HealthBar = Img("Health"); i.HealthLostBar = Img("HealthLost");
            i.StaminaBar = Img("Stamina"); i.MugshotImage = Img("Mugshot"); i.SoundImage = Img("Sound"); i.MusicImage = Img("Music");
            // Three sprites per toggle.
            i.SoundSprites = new Sprite[3]; i.MusicSprites = new Sprite[3];
            i.CrosshairOn = new Sprite(); i.CrosshairOff = new Sprite();
            i.JumpButton = Btn("Jump"); i.LanrilorButton = Btn("Lanrilor"); i.CatchButton = Btn("Catch");
            i.DigButton = Btn("Dig"); i.AttackButton = Btn("Attack"); i.PauseButton = Btn("Pause");
            i.RunButton = new GameObject("Run"); i.JoystickContainer = padBase.gameObject;
            i.PadTiltText = new GameObject("PadTilt").AddComponent<Text>();
            i.Joystick = stick;
        });
        // One frame after every object exists, so the scene is live before the test body starts.
        Engine.Frame();
    }

    /// <summary>
    /// Layer 0 and no tag unless given. The collider is returned so callers can, for example, make
    /// it a trigger.
    /// </summary>
    protected static BoxCollider Box(string name, Vector3 at, Vector3 size, int layer = 0, string tag = null)
    {
        var b = new GameObject(name).AddComponent<BoxCollider>();
        b.size = size; b.transform.position = at; b.gameObject.layer = layer;
        if (tag != null) b.gameObject.tag = tag;
        return b;
    }

    static Image Img(string name) => new GameObject(name).AddComponent<Image>();
    static Button Btn(string name) => new GameObject(name).AddComponent<Button>();

    /// <summary>A finger pressed at the pad's centre and dragged by (x, y) screen units.</summary>
    protected void Drag(float x, float y)
    {
        // Pressing at the origin first matters, because the drag position is read relative to the
        // press. Drag(0, 60) yields a pad direction whose z is 0.6.
        stick.OnPointerDown(new PointerEventData(null) { position = Vector2.zero });
        stick.OnDrag(new PointerEventData(null) { position = new Vector2(x, y) });
    }

    /// <summary>
    /// After release the pad direction reads back as zero.
    /// </summary>
    protected void Release() => stick.OnPointerUp(new PointerEventData(null));

    /// <summary>
    /// Passes when the two points are closer than the tolerance, 0.05 units by default; the message
    /// shows both vectors.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");
}

public class PlayerTests : PlayerScene
{
    [Fact]
    public void J15_JoystickWalksRunsTurnsAndBacksUp()
    {
        // Half a second lets the dog settle onto the ground before input starts.
        Engine.Run(0.5f);
        Assert.True(dog.ccont.isGrounded);

        Drag(0, 100);   // full forward: run straight ahead
        // A full forward drag gives 1 on both y and z, and 0 on x.
        Assert.Equal(new Vector3(0, 1, 1), stick.GetPadDirection());
        Engine.Run(1f);
        Assert.True(dog.running);
        // After one second of full run, z must lie between 0.72 and 1.01 times the top speed. With
        // a top speed of 10, that is 7.2 to 10.1.
        Assert.InRange(dog.transform.position.z, 0.8f * dog.Speed.maxValue * 0.9f, dog.Speed.maxValue * 1.01f);
        Assert.Equal(0f, dog.transform.eulerAngles.y, 2);

        Drag(100, 0);   // full right: turns clockwise while moving on
        Engine.Run(0.5f);
        // Half a second of full right deflection must turn the yaw clockwise by between 10 and 90
        // degrees.
        Assert.InRange(dog.transform.eulerAngles.y, 10f, 90f);

        Release();
        Assert.Equal(Vector3.zero, stick.GetPadDirection());
        Engine.Run(0.5f);
        Assert.False(dog.walking || dog.running);
        // Once the pad is released, both gait flags drop and speed returns to zero within half a
        // second.
        Assert.Equal(0f, dog.Speed.currentValue, 2);

        float yaw = dog.transform.eulerAngles.y;
        Vector3 before = dog.transform.position;
        // The small sideways offset checks that steering is ignored while reversing. The dog must
        // move at least half a unit backwards along its facing, and its yaw must not change.
        Drag(-20, -100); // pulled back: backs up slowly without turning
        Engine.Run(1f);
        Assert.True(dog.Speed.currentValue < 0f);
        Assert.True(Vector3.Dot(dog.transform.position - before, dog.transform.forward) < -0.5f);
        Assert.Equal(yaw, dog.transform.eulerAngles.y, 2);
    }

    /// <summary>
    /// With a pad radius of 100, a drag of 60 gives 0.6 and walks, 30 gives 0.3 and does neither,
    /// and 150 clamps to 1.0 and runs.
    /// </summary>
    [Theory]
    [InlineData(60, true, false)]   // past half the radius: walks
    [InlineData(30, false, false)]  // under half: neither
    [InlineData(150, false, true)]  // beyond the rim: clamped to full, runs
    public void J15_PadDistanceChoosesWalkOrRun(float y, bool walking, bool running)
    {
        Engine.Run(0.2f);
        Drag(0, y);
        Assert.Equal(Mathf.Min(y, 100) / 100f, stick.GetPadDirection().z, 3);
        // One frame for the player to read the pad.
        Engine.Frame();
        Assert.Equal(walking, dog.walking);
        Assert.Equal(running, dog.running);
    }

    [Fact]
    public void J15_SittingOrLayingHoldsTheJumpAndLayingCrawls()
    {
        Engine.Run(0.5f);
        // Lying down before jumping checks that the jump is ignored while laying. Crawling speed
        // must stay positive but no higher than a seventh of the top speed, plus 0.01 slack.
        hud.Crawl();
        Assert.True(dog.anim.GetBool("Laying"));
        hud.Jump();
        Drag(0, 100);
        Engine.Run(1f);
        Assert.InRange(dog.Speed.currentValue, 0.1f, dog.Speed.maxValue / 7f + 0.01f);
        Assert.False(dog.anim.GetBool("Jump"));
        Assert.False(dog.jumping);
    }

    [Fact]
    public void J15_SideStickFindsTheGroundOnTheDefaultLayer()
    {
        Engine.Run(0.5f);
        // The step's top is at 0.8, which is 0.2 below the dog's pivot at y = 1. It sits on the
        // default layer 0.
        Box("Step", new Vector3(0, 0.4f, 0), new Vector3(2, 0.8f, 2));   // within the probe's 0.3 below the pivot
        var side = ScriptableObject.CreateInstance<SideStickMovement>();
        side.Move(dog);
        Assert.False(dog.inAir);
        // inAir is forced back to true so the next check depends on MoveReference alone, not on
        // the state left by Move.
        dog.inAir = true;
        side.MoveReference(dog);
        Assert.False(dog.inAir);
    }

    [Fact]
    public void J21_HudButtonsReachThePlayer()
    {
        Engine.Run(0.5f);
        // jumping is set at once. After 0.2 s the Jump flag is on and the dog is more than 0.2
        // above its start, and the following 2 s let it land.
        hud.Jump();
        Assert.True(dog.jumping);
        Engine.Run(0.2f);
        Assert.True(dog.anim.GetBool("Jump"));
        Assert.True(dog.transform.position.y > 1.2f);
        Engine.Run(2f);

        // Walking toggles on each call. Running(true) sets both walking and running. The calls
        // after the reverse check restore the idle state.
        hud.Walking();
        Assert.True(dog.walking);
        hud.Walking();
        Assert.False(dog.walking);
        hud.Running(true);
        Assert.True(dog.walking && dog.running);
        hud.Reversing(true);
        Assert.True(dog.reverse);
        hud.Reversing(false);
        hud.Running(false);
        hud.Walking();

        hud.Sit();
        Assert.True(dog.anim.GetBool("Sitting"));
        // Sniffing must play the sniffing clip on the effects source. The first Crawl then
        // replaces sniff with laying, and a second Crawl clears laying.
        hud.Sniff();
        Assert.True(dog.anim.GetBool("Sniff"));
        Assert.Same(AudMgr.instance.sniffing, AudMgr.instance.SFXSource.clip);
        hud.Crawl();
        Assert.False(dog.anim.GetBool("Sniff"));
        Assert.True(dog.anim.GetBool("Laying"));
        hud.Crawl();
        Assert.False(dog.anim.GetBool("Laying"));

        hud.Catch();
        Assert.True(dog.catchBaddie);

        hud.Bark();
        Assert.True(dog.barking);
        // barkTick must rise within a second and stay up for only one frame.
        Assert.True(Engine.RunUntil(() => dog.barkTick, 1f));
        Engine.Frame();
        Assert.False(dog.barkTick);

        hud.Roll();
        // A roll locks movement and sets the Trick flag; 2.1 s is enough for it to release.
        Assert.True(dog.rolling && !dog.canMove && dog.anim.GetBool("Trick"));
        Engine.Run(2.1f);
        Assert.True(!dog.rolling && dog.canMove);
    }

    [Fact]
    public void J21_DigScoresOnceAtTheLastBurstAndFreesThePlayer()
    {
        Engine.Run(0.2f);
        hud.Dig();
        Assert.True(dog.digging && !dog.canMove && dog.anim.GetBool("Digging"));
        float t = 0, firstTick = -1;
        // Counts one sixtieth of a second per frame and records when digTick first appears. The 6
        // s cap stops the loop if digging never ends.
        while (dog.digging && t < 6f) { Engine.Frame(); t += 1f / 60f; if (dog.digTick && firstTick < 0) firstTick = t; }
        Assert.InRange(firstTick, 3.6f, 3.7f);   // the sum of the burst delays
        Assert.InRange(t, 4.25f, 4.4f);          // then two thirds of a second more
        // Seven bursts of 100 plus one of 300, 1000 particles in total, and the count must match
        // only once.
        Assert.Equal(100 * 7 + 300, dog.digParticles.emitted);
        Assert.True(dog.canMove);
        Assert.False(dog.anim.GetBool("Digging"));
    }

    [Fact]
    public void J21_BusyPlayerIgnoresButtons()
    {
        Engine.Run(0.5f);
        // With canMove false, none of the five buttons may start an action.
        dog.canMove = false;
        hud.Dig(); hud.Bark(); hud.Roll(); hud.Sit(); hud.Jump();
        Assert.False(dog.digging || dog.barking || dog.rolling || dog.jumping || dog.anim.GetBool("Sitting"));
        dog.canMove = true;
        // At top speed, sniffing and crawling are both refused.
        dog.Speed.currentValue = dog.Speed.maxValue;   // moving fast: no sniffing or crawling
        hud.Sniff(); hud.Crawl();
        Assert.False(dog.anim.GetBool("Sniff") || dog.anim.GetBool("Laying"));
    }

    [Fact]
    public void J21_MainButtonFollowsNearestNpcAndChangeMainButton()
    {
        Engine.Run(0.2f);
        Assert.True(hud.JumpButton.gameObject.activeSelf);
        var npc = Make<NPCController>("Walker", n =>
        {
            n.gameObject.AddComponent<Animator>();
            n.gameObject.layer = LayerMask.NameToLayer("NPCs");
            // An NPC 7 units ahead brings up Attack in place of Jump; moved to 9 units, Jump
            // returns. The switch distance lies between those two values.
            n.transform.position = new Vector3(0, 1, 7f);
        });
        Engine.Frame();
        Assert.True(hud.AttackButton.gameObject.activeSelf);
        Assert.False(hud.JumpButton.gameObject.activeSelf);

        hud.Attack();
        Assert.True(dog.anim.GetBool("AttackJumping"));

        npc.transform.position = new Vector3(0, 1, 9f);
        Engine.Frame();
        Assert.True(hud.JumpButton.gameObject.activeSelf);
        Assert.False(hud.AttackButton.gameObject.activeSelf);

        // Forcing CATCH shows only the catch button. The second overload then selects LANRILOR
        // from the pair it is given.
        hud.ChangeMainButton(InputController.MainButtonType.CATCH);
        Assert.True(hud.CatchButton.gameObject.activeSelf);
        Assert.False(hud.JumpButton.gameObject.activeSelf || hud.LanrilorButton.gameObject.activeSelf);
        hud.ChangeMainButton(false, InputController.MainButtonType.DIG, InputController.MainButtonType.LANRILOR);
        Assert.True(hud.LanrilorButton.gameObject.activeSelf);
        Engine.Frame();   // the count of NPCs has not changed: the choice stands
        Assert.True(hud.LanrilorButton.gameObject.activeSelf);
    }

    /// <summary>
    /// A fader with an Image and a death tracker whose continue point is (30, 1, 40), facing 90
    /// degrees of yaw.
    /// </summary>
    DeathTracker Death()
    {
        Make<Fader>("Fader", f => f.gameObject.AddComponent<Image>());
        return Make<DeathTracker>("DeathTracker", d =>
        {
            d.ContinueSpawn = new GameObject("Continue").transform;
            d.ContinueSpawn.position = new Vector3(30, 1, 40);
            d.ContinueSpawn.rotation = Quaternion.Euler(0, 90, 0);
        });
    }

    [Fact]
    public void J22_EnemyHitTakesOneHealthAndStunsForAWhile()
    {
        Death();
        Engine.Run(0.2f);
        float health = dog.Health.currentValue;
        Assert.True(health > 1);
        // A trigger tagged Enemy, one unit to the dog's side, overlaps it on the next frame.
        Box("Thug", new Vector3(1, 1, 0), Vector3.one, tag: "Enemy").isTrigger = true;
        Engine.Frame();
        Assert.Equal(health - 1, dog.Health.currentValue);
        Assert.True(dog.hit && !dog.canMove);
        Assert.True(dog.anim.GetBool("TakeDamageR") || dog.anim.GetBool("TakeDamageL"));
        Assert.Same(AudMgr.instance.getHit, AudMgr.instance.SFXSource.clip);
        // A fall during the stun must not cost a second point of health. After 2 s the dog may
        // move again and has not been displaced.
        dog.FallOver(1);   // still hit: no second loss
        Assert.Equal(health - 1, dog.Health.currentValue);
        Engine.Run(2f);
        Assert.True(dog.canMove);
        Assert.Equal(health - 1, dog.Health.currentValue);
        Assert.Equal(new Vector3(0, 1, 0), dog.transform.position);
    }

    [Fact]
    public void J22_DeathInFreeRoamRespawnsAtTheContinuePoint()
    {
        DeathTracker tracker = Death();
        Engine.Run(0.2f);
        dog.Health.currentValue = 1;
        // Falling with one health left kills the dog. The -1 argument goes with the DeadLeft pose
        // asserted below.
        dog.FallOver(-1);
        Engine.Frame();
        Assert.Equal(0f, dog.Health.currentValue);
        Assert.True(dog.anim.GetBool("DeadLeft"));
        // During death the camera's maximum distance is 25; after respawn it is back to 10.
        Assert.Equal(25f, cam.cameraMaxDistance);
        Engine.Run(2.5f);
        Assert.True(dog.anim.GetBool("DeadLeft"));   // the death pose holds
        // The pose holds through 2.5 s. The dog must then reach the continue point within the next
        // 1.5 s, keep its 90 degrees of yaw, and regain control.
        Assert.True(Engine.RunUntil(() => dog.transform.position.x > 29f, 1.5f));
        Assert.Equal(new Vector3(30, 1, 40), dog.transform.position);
        Assert.Equal(90f, dog.transform.eulerAngles.y, 2);
        Assert.False(dog.anim.GetBool("DeadLeft"));
        Assert.True(Engine.RunUntil(() => dog.canMove, 1.5f));
        Assert.Equal(10f, cam.cameraMaxDistance);
        Engine.Run(1f);
        Assert.Equal(new Vector3(30, 1, 40), dog.transform.position);
    }

    [Fact]
    public void J22_DeathInAMissionLeavesItAsAFailure()
    {
        Death();
        Make<ObjectiveArrow>("Arrow");
        // Static references are cleared before the mission's helpers are made.
        CityPopManTracker._instance = null; CenterScreenText.instance = null; ArrowCamRewrite.instance = null;
        Make<CityPopManTracker>("CityPop", c => c.cityPopMans = new CityPopManTracker.PopTracker[0]);
        Make<CenterScreenText>("CenterText", c => c.gameObject.AddComponent<Text>());
        Make<Minimap2ElectricBoogaloo>("Minimap", m =>
        {
            m.gameObject.AddComponent<Camera>();
            // One icon definition is shared by every icon kind.
            m.playerIcon = m.opponentIcon = m.missionIcon = m.raceIcon = m.chaseIcon = m.clueIcon =
                new Minimap2ElectricBoogaloo.MinimapIconDefinition { IconPrefab = new GameObject("Icon") };
        });
        MissionContext mission = Make<MissionContext>("Race", m =>
        {
            m.missionType = MissionType.RACE;
            m.RaceRing = new GameObject("Ring");
            m.PlayerEnd = new GameObject("End").transform;
            m.PlayerEnd.position = new Vector3(-20, 1, 5);
            m.EnableThese = new GameObject[0]; m.DisableThese = new GameObject[0];
        });
        var race = mission.gameObject.AddComponent<DragRaceExtension>();
        race.context = mission;
        mission.Player = dog;
        // The race starts already in progress, with this dog as its player and as the current
        // mission.
        mission.state = new InProgressState(race);
        GMRewrite.currentMission = mission;
        Engine.Run(0.2f);

        dog.Health.currentValue = 1;
        dog.FallOver(1);
        // Dying ends the mission within 5 s as a loss, counts one failure and moves the dog to the
        // race's end point. The mission then settles outside-mission, control returns, and the
        // camera distance resets to 10.
        Assert.True(Engine.RunUntil(() => GMRewrite.currentMission == null, 5f));
        Assert.False(mission.Win);
        Assert.Equal(1, mission.FailureCount);
        Assert.Equal(new Vector3(-20, 1, 5), dog.transform.position);
        Assert.True(Engine.RunUntil(() => mission.state is OutsideMissionState && dog.canMove, 5f));
        Assert.Equal(10f, cam.cameraMaxDistance);
    }
}
