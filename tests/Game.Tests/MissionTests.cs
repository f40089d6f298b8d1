/*
 * MissionScene builds in code the free-roam objects a mission needs. It also gives helpers to
 * enter a mission's trigger, wait for it to start, press buttons and answer YesNoDialog prompts.
 * Build first resets the static game state, then makes the singletons, the ground and the dog, and
 * finally calls Mission, which adds an opponent, a MissionContext with its extension and a
 * MissionRehost trigger; calling Mission again adds more missions to the same scene. MissionTests
 * uses these to check the shared mission flow: the trigger and setup, the no-health prompt,
 * rewards and failure counts, the skip offer, saving and loading, both dialogue systems, comic
 * cutscenes and the centre-screen countdown.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static World;

/// <summary>
/// A free-roam scene holding one mission, built as the scene file holds it: Fader, AudMgr (mixer and
/// sources), the HUD (InputController with joystick, bars, score), DialogueComic, CenterScreenText,
/// YesNoDialog, minimap, city population tracker, day/night (Day id 0, Night id 1), ground, the dog
/// (PlayerController, current character), an opponent (NPCController) and the mission: MissionContext
/// with its extension (TExt, added on the mission object), starts and ends, EnableThese/DisableThese,
/// race ring, and a MissionRehost trigger at the mission's place (GetRehost). Static game state a
/// mission reads is set afresh. Use it from a test deriving World:
///   var ctx = MissionScene.Build&lt;MyExtension&gt;(c => c.missionType = MissionType.MAINMISSION, ext => ...);
///   MissionScene.Start(ctx);   // the dog walks into the trigger; true once the mission runs
///   ctx.Win = true; ctx.missionExtension.Exit();   // then Engine.RunUntil(() => ctx.state is OutsideMissionState)
/// </summary>
public static class MissionScene
{
    /// <summary>
    /// Builds with the base MissionExtension and no extension setup.
    /// </summary>
    public static MissionContext Build(Action<MissionContext> setup = null) => Build<MissionExtension>(setup);

    public static MissionContext Build<TExt>(Action<MissionContext> setup = null, Action<TExt> extSetup = null) where TExt : MissionExtension
    {
        // Static game state outlives a test's objects, so it is reset before building. The
        // dialogue tests show that dialogue sets timeScale to 0, which is why it is set back to 1.
        GMRewrite.currentMission = null;
        GMRewrite.canChangeControl = true;
        GMRewrite.canSkipLevel = false;
        GMRewrite._controlMethod = GMRewrite._previousMethod = 0;
        GMRewrite.tutorialStaminaLost = true;
        Time.timeScale = 1;

        Make<Fader>("Fader", f => f.gameObject.AddComponent<Image>());
        // J41 checks the names of the raceBeep and raceStart clips.
        Make<AudMgr>("AudMgr", a =>
        {
            a.mixer = new AudioMixer();
            a.BGMSource = new GameObject("BGM").AddComponent<AudioSource>();
            a.SFXSource = new GameObject("SFX").AddComponent<AudioSource>();
            a.UISource = new GameObject("UI").AddComponent<AudioSource>();
            a.raceBeep = Resources.Load<AudioClip>("raceBeep");
            a.raceStart = Resources.Load<AudioClip>("raceStart");
            a.FreeroamMusic = Resources.Load<AudioClip>("FreeroamMusic");
        });
        // Gameplay controls go under GameplayContainer, and sound and music images under
        // GamepauseContainer. J40 checks that GameplayContainer hides while a comic shows.
        Make<InputController>("HUD", h =>
        {
            h.GameplayContainer = new GameObject("Gameplay");
            h.GamepauseContainer = new GameObject("Pause");
            h.Score = Ui<Text>("Score", h.GameplayContainer);
            h.crosshair = Ui<Image>("Crosshair", h.GameplayContainer);
            h.HealthBar = Ui<Image>("Health", h.GameplayContainer);
            h.HealthLostBar = Ui<Image>("HealthLost", h.GameplayContainer);
            h.StaminaBar = Ui<Image>("Stamina", h.GameplayContainer);
            h.SoundImage = Ui<Image>("Sound", h.GamepauseContainer);
            h.MusicImage = Ui<Image>("Music", h.GamepauseContainer);
            // Sound and music share one three-slot array.
            h.SoundSprites = h.MusicSprites = new Sprite[3];
            h.JumpButton = Ui<Button>("Jump", h.GameplayContainer);
            h.LanrilorButton = Ui<Button>("Lanrilor", h.GameplayContainer);
            h.CatchButton = Ui<Button>("Catch", h.GameplayContainer);
            h.DigButton = Ui<Button>("Dig", h.GameplayContainer);
            h.AttackButton = Ui<Button>("Attack", h.GameplayContainer);
            // The joystick is a child of its base image, and the base serves as JoystickContainer.
            var pad = Ui<Image>("JoystickBase", h.GameplayContainer);
            h.Joystick = Ui<Joystick>("Joystick", pad.gameObject);
            h.JoystickContainer = pad.gameObject;
            h.RunButton = new GameObject("Run");
            h.PadTiltText = Ui<Text>("PadTilt", h.GamepauseContainer);
        });
        Make<DialogueComic>("DialogueComic", d =>
        {
            // Loads one headshot per character in enum order, from Heads/ plus the name. J39 reads
            // sprite names such as PUMP.
            d.headshots = Enum.GetNames(typeof(ComicLine.character)).Select(n => Resources.Load<Sprite>("Heads/" + n)).ToArray();
            d.mapFragments = new GameObject[0];
            d.playContainer = new GameObject("Play");
            d.buttonContainer = new GameObject("Buttons");
            d.buttonContainer123 = new GameObject("Buttons123");
            // Each text sits inside its own box object. J39 checks that the left box hides when
            // the speaker is on the right.
            d.textLeft = Ui<Text>("TextLeft", new GameObject("BoxLeft")).gameObject;
            d.textRight = Ui<Text>("TextRight", new GameObject("BoxRight")).gameObject;
            d.textUpperRight = Ui<Text>("TextUpperRight", new GameObject("BoxUpperRight")).gameObject;
            d.headLeft = Ui<Image>("HeadLeft", null).gameObject;
            d.headRight = Ui<Image>("HeadRight", null).gameObject;
            d.headUpperRight = Ui<Image>("HeadUpperRight", null).gameObject;
            // Buttons, heads and text boxes all start hidden, so buttonContainer.activeSelf shows
            // whether a dialogue is open, and ReadOn loops on it.
            foreach (var go in new[] { d.buttonContainer, d.buttonContainer123, d.headLeft, d.headRight, d.headUpperRight,
                                       d.textLeft.transform.parent.gameObject, d.textRight.transform.parent.gameObject })
                go.SetActive(false);
        });
        Make<ComicCutsceneManager>("Cutscenes", m =>
        {
            var canvas = Ui<ComicCanvas>("ComicCanvas", null);
            canvas.mover = canvas.gameObject.AddComponent<ComicPanelMover>();
            canvas.ComicPanel = Ui<Image>("ComicPanel", canvas.gameObject);
            // Holds three cutscenes; index 1 is Intro2, which J40 plays.
            canvas.cutsceneNames = new[] { "Comics/Intro1", "Comics/Intro2", "Comics/Outro" };
            m.comicMan = Ui<ComicManager>("ComicManager", canvas.gameObject);
            m.comicMan.canvas = canvas;
            m.comicMan.audioQueues = canvas.cutsceneNames.Select(n =>
            {
                var q = Ui<ComicAudioQueue>(n + "Audio", canvas.gameObject);
                // Each queue holds one segment that starts at 0.5 seconds. J40 waits 1.1 seconds
                // before checking that the voice is playing.
                q.segments.Add(new ComicAudioQueue.AudioSegment { startTime = 0.5f, clip = Resources.Load<AudioClip>(n) });
                return q;
            }).ToArray();
            m.comicMan.nav = Ui<ComicNavigation>("ComicNav", canvas.gameObject);
            m.comicMan.nav.buttons = new[] { Ui<Button>("Close", canvas.gameObject), Ui<Button>("Replay", canvas.gameObject) };
            // Button 0 closes the comic and button 1 replays it.
            m.comicMan.nav.buttons[0].onClick.AddListener(m.CloseComic);
            m.comicMan.nav.buttons[1].onClick.AddListener(m.Replay);
            // While a comic plays, the HUD's gameplay container is hidden and the comic canvas
            // shown.
            m.DisableThese = new[] { InputController.instance.GameplayContainer };
            m.EnableThese = new[] { canvas.gameObject };
        });
        Make<CenterScreenText>("CenterText", c => c.gameObject.AddComponent<Text>());
        Make<YesNoDialog>("YesNoDialog");
        Make<AccessoryShop>("Shop", a => a.ScoreDisplay = Ui<Text>("ShopScore", null));
        // The store listener is static and outlives a test's objects: this scene's Purchaser starts it anew.
        typeof(Purchaser).GetField("m_StoreController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Make<Purchaser>("Purchaser");
        Make<CityPopManTracker>("PopTracker", p => p.cityPopMans = new CityPopManTracker.PopTracker[0]);
        // Sets up two times of day. J37 expects id 1 (Night) after a paid skip.
        Make<DayNightManager>("DayNight", d =>
        {
            d.StreetLightMaterial = new Material(Shader.Find("Lamp"));
            d.TimeOfDayList.Add(new DayNightManager.TimeOfDay { id = 0, name = "Day", light = new GameObject("Sun"), peopleOn = true });
            d.TimeOfDayList.Add(new DayNightManager.TimeOfDay { id = 1, name = "Night", light = new GameObject("Moon"), lampsOn = true });
        });
        Make<Minimap2ElectricBoogaloo>("Minimap", m =>
        {
            m.gameObject.AddComponent<Camera>();
            // The Func makes a fresh prefab on each call, so the six icons do not share one.
            Func<Minimap2ElectricBoogaloo.MinimapIconDefinition> icon = () => new Minimap2ElectricBoogaloo.MinimapIconDefinition
            { IconPrefab = Make<MinimapDot>("IconPrefab", dot => dot.gameObject.AddComponent<MeshRenderer>()).gameObject };
            m.playerIcon = icon(); m.opponentIcon = icon(); m.missionIcon = icon();
            m.raceIcon = icon(); m.chaseIcon = icon(); m.clueIcon = icon();
        });
        Make<CameraRewrite>("MainCamera", c => c.gameObject.AddComponent<Camera>());
        // A 1000-unit slab whose top sits at y 0, so objects placed at y 1 stand on it.
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(1000, 1, 1000);
        ground.transform.position = new Vector3(0, -0.5f, 0);

        PlayerController dog = Make<PlayerController>("Dog", p =>
        {
            p.gameObject.AddComponent<Animator>();
            p.sniff = new GameObject("Sniff");
            p.digParticles = new GameObject("DigParticles").AddComponent<ParticleSystem>();
            // (0, 1, −40) is outside the 4-unit trigger at the origin. Reenter moves the dog back
            // here to leave the trigger.
            p.transform.position = new Vector3(0, 1, -40);
        });
        // The dog is the only available character and the current one.
        GMRewrite.availableCharacters = new Entity[] { dog };
        GMRewrite.currentCharacter = dog;
        return Mission(setup, extSetup);
    }

    /// <summary>One more mission in the scene that Build made (Build makes the first): its own
    /// opponent, starts and ends, props, race ring and trigger; place it with setup (transform).</summary>
    public static MissionContext Mission<TExt>(Action<MissionContext> setup = null, Action<TExt> extSetup = null) where TExt : MissionExtension
    {
        NPCController opponent = Make<NPCController>("Opponent", n =>
        {
            n.gameObject.AddComponent<Animator>();
            // The opponent starts idle at (30, 1, 30).
            n.SetMovement(MovementBase.CreateIdle());
            n.transform.position = new Vector3(30, 1, 30);
        });

        // One ring object is shared by the context and the trigger.
        var ring = new GameObject("RaceRing");
        MissionContext ctx = Make<MissionContext>("Mission", c =>
        {
            c.transform.position = new Vector3(0, 1, 0);
            // The extension is added as TExt on the mission's own object.
            c.missionExtension = c.gameObject.AddComponent<TExt>();
            c.Opponent = opponent;
            c.PlayerStart = Point("PlayerStart", new Vector3(10, 1, 10));
            c.OpponentStart = Point("OpponentStart", new Vector3(12, 1, 10));
            c.PlayerEnd = Point("PlayerEnd", new Vector3(-10, 1, -10));
            c.OpponentEnd = Point("OpponentEnd", new Vector3(-12, 1, -10));
            c.EnableThese = new[] { new GameObject("MissionProps") };
            // Mission props start hidden; J34 checks they are shown once the mission runs and that
            // FreeRoamProps is hidden.
            c.EnableThese[0].SetActive(false);
            c.DisableThese = new[] { new GameObject("FreeRoamProps") };
            c.RaceRing = ring;
            // J36 shows the effect: 1000 bones become 1500 after the first win and 1600 after a
            // repeat.
            c.BonesReward = 500;
            c.BonesRepeatReward = 100;
            c.WinMessage = "WIN";
            c.LoseMessage = "LOSE";
            // Empty intros and dialogue let a mission start without comics unless setup supplies
            // them.
            c.introToPlay = c.outroToPlay = new int[0];
            c.dialogue = c.outroDialog = new ComicLine[0];
            // Setup runs after the defaults, so it can override any of them, including the
            // position.
            setup?.Invoke(c);
        });
        // Extension setup runs after the context is built and before the trigger exists.
        extSetup?.Invoke((TExt)ctx.missionExtension);
        Make<MissionRehost>("MissionTrigger", r =>
        {
            // The trigger is a 4-unit box centred wherever setup put the context.
            r.transform.position = ctx.transform.position;
            var box = r.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4, 4, 4);
            r.context = ctx;
            r.RaceRing = ring;
        });
        return ctx;
    }

    /// <summary>Enters the trigger and runs until the mission is in progress with the fade over.</summary>
    public static bool Start(MissionContext ctx)
    {
        Enter(ctx);
        // Gives the mission 3 seconds to reach InProgressState with the fade finished.
        return Engine.RunUntil(() => ctx.state is InProgressState && Fader.status == Fader.FaderStatus.ENDFADE, 3f);
    }

    /// <summary>The dog walks into the mission's trigger (one frame runs the physics step).</summary>
    public static void Enter(MissionContext ctx)
    {
        // Moves the dog onto the trigger; the frame lets the physics step register the entry.
        GMRewrite.currentCharacter.transform.position = GetRehost(ctx).transform.position;
        Engine.Frame();
    }

    public static MissionRehost GetRehost(MissionContext ctx) =>
        UnityEngine.Object.FindObjectsOfType<MissionRehost>().First(r => r.context == ctx);

    /// <summary>Presses a YesNoDialog reply by its text, as a touch would (down, one frame, up).</summary>
    public static void Reply(string text)
    {
        // A reply button is found by its object name, which equals the reply text.
        var button = UnityEngine.Object.FindObjectsOfType<YNDButton>().First(b => b.name == text);
        button.OnPointerDown(new PointerEventData(null));
        Engine.Frame();
        // The reply can destroy the button during that frame. Unity's bool test is then false, so
        // the pointer-up is skipped.
        if (button) button.OnPointerUp(new PointerEventData(null));
    }

    /// <summary>Clicks a button as the engine delivers a click: only when it is shown and interactable.</summary>
    public static void Press(Button button)
    {
        // Fails the test if the button is hidden or disabled, since a real click could not reach
        // it.
        Assert.True(button.gameObject.activeInHierarchy && button.interactable);
        button.onClick.Invoke();
    }

    static T Ui<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
        // The RectTransform comes first so it is a UI object. A null parent leaves it at the root.
        go.AddComponent<RectTransform>();
        if (parent) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    static Transform Point(string name, Vector3 at)
    {
        var t = new GameObject(name).transform;
        t.position = at;
        return t;
    }
}

public class MissionTests : World
{
    /// <summary>
    /// Outside, the ring shows. On entry, currentMission is set at once; after one more frame the
    /// setup state has hidden the free-roam props and the ring, and once running the player and
    /// opponent are at their starts.
    /// </summary>
    [Fact]
    public void J34_EnteringTheTriggerStartsTheMission()
    {
        MissionContext ctx = MissionScene.Build();
        Engine.Frame();
        Assert.IsType<OutsideMissionState>(ctx.state);
        Assert.True(ctx.RaceRing.activeSelf);

        MissionScene.Enter(ctx);
        Assert.Same(ctx, GMRewrite.currentMission);
        Engine.Frame();
        // The setup state's type is checked by its name only.
        Assert.Equal("SetupMissionState", ctx.state.GetType().Name);
        Assert.False(ctx.DisableThese[0].activeSelf);
        Assert.False(ctx.RaceRing.activeSelf);

        Assert.True(Engine.RunUntil(() => ctx.state is InProgressState, 3f));
        Assert.Equal(ctx.PlayerStart.position, ctx.Player.transform.position);
        Assert.Equal(ctx.OpponentStart.position, ctx.Opponent.transform.position);
        Assert.True(ctx.EnableThese[0].activeSelf);
        Assert.Same(ctx.missionExtension, ((InProgressState)ctx.state).GetExtension());
        Assert.Same(ctx, ctx.missionExtension.context);
    }

    /// <summary>
    /// Moving to the dog's start and running a frame leaves the trigger, so the next Enter counts
    /// as a fresh entry.
    /// </summary>
    static void Reenter(MissionContext ctx)
    {
        GMRewrite.currentCharacter.transform.position = new Vector3(0, 1, -40);
        Engine.Frame();
        MissionScene.Enter(ctx);
    }

    /// <summary>
    /// BONES costs 2000 (2500 → 500). WATCH AD costs nothing and shows one ad. CANCEL keeps 2500,
    /// leaves health at 0 and starts nothing.
    /// </summary>
    [Theory]
    [InlineData(2500, "BONES", true, 500)]
    [InlineData(0, "WATCH AD", true, 0)]
    [InlineData(2500, "CANCEL", false, 2500)]
    public void J35_NoHealthPromptRefillsAndStartsOrCancels(int bones, string reply, bool starts, int bonesAfter)
    {
        // Ads are initialised so the WATCH AD reply can show one.
        UnityEngine.Advertisements.Advertisement.Initialize("ads", true);
        MissionContext ctx = MissionScene.Build(c => c.missionType = MissionType.MAINMISSION);
        Entity dog = GMRewrite.currentCharacter;
        GMRewrite.SetScore(bones);
        Engine.Frame();
        // Leaves the dog at zero health and not killable.
        dog.Health.currentValue = 0;   // as the death sequence leaves it
        dog.GetComponent<PlayerController>().killable = false;

        MissionScene.Enter(ctx);
        Engine.Frame();
        // The prompt pauses time and leaves currentMission unset.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(YesNoDialog.instance.IsShowing());
        Assert.Null(GMRewrite.currentMission);

        MissionScene.Reply(reply);
        Engine.Frame();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(YesNoDialog.instance.IsShowing());
        Assert.Equal(bonesAfter, GMRewrite.GetScore());
        // Health is refilled to its maximum only when the mission starts.
        Assert.Equal(starts ? dog.Health.maxValue : 0f, dog.Health.currentValue);
        Assert.Equal(reply == "WATCH AD" ? 1 : 0, UnityEngine.Advertisements.Advertisement.shows.Count);
        Assert.Equal(starts, Engine.RunUntil(() => ctx.state is InProgressState, 3f));
        if (starts) return;

        // Re-entering right after a cancel shows no prompt; after 30 more seconds it shows again
        // and pauses time.
        Reenter(ctx);
        Engine.Frame();
        Assert.False(YesNoDialog.instance.IsShowing());
        Engine.Run(30f);
        Reenter(ctx);
        Engine.Frame();
        Assert.True(YesNoDialog.instance.IsShowing());
        Assert.Equal(0f, Time.timeScale);
    }

    static void Play(MissionContext ctx) => Assert.True(MissionScene.Start(ctx));

    static bool BackInFreeRoam(MissionContext ctx) => Engine.RunUntil(() => ctx.state is OutsideMissionState, 5f);

    /// <summary>
    /// The first win pays BonesReward and the repeat pays BonesRepeatReward. OnMissionCompleted
    /// fires only on the first completion.
    /// </summary>
    [Fact]
    public void J36_WinPaysFirstThenRepeatRewardAndRaisesTheEventOnce()
    {
        MissionContext ctx = MissionScene.Build();
        int completed = 0;
        ctx.OnMissionCompleted.AddListener(() => completed++);
        GMRewrite.SetScore(1000);

        Play(ctx);
        ctx.Win = true;
        ctx.missionExtension.Exit();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal("WIN", UnityEngine.Object.FindObjectOfType<CenterScreenText>().GetComponent<Text>().text);
        Assert.Null(GMRewrite.currentMission);
        // After the win the player is moved to PlayerEnd and can move.
        Assert.Equal(ctx.PlayerEnd.position, ctx.Player.transform.position);
        Assert.True(ctx.Player.canMove);
        Assert.False(ctx.EnableThese[0].activeSelf);
        Assert.True(ctx.DisableThese[0].activeSelf);
        Assert.Equal((1, true, 1500, 1, 0), (ctx.CompletionCount, ctx.MissionCompleted, GMRewrite.GetScore(), completed, ctx.FailureCount));

        // Waits 1.5 seconds before the replay.
        Engine.Run(1.5f);
        Play(ctx);
        ctx.Win = true;
        ctx.missionExtension.Exit();
        Assert.True(BackInFreeRoam(ctx));
        Assert.Equal((2, 1600, 1), (ctx.CompletionCount, GMRewrite.GetScore(), completed));
    }

    [Theory]
    [InlineData("lose", 1)]
    [InlineData("exit", 0)]
    [InlineData("restart", 0)]
    public void J36_LossCountsAFailureButLeavingOrRestartingDoesNot(string end, int failures)
    {
        MissionContext ctx = MissionScene.Build();
        GMRewrite.SetScore(1000);
        Play(ctx);
        // Exit without Win counts as a loss. ExitToFreeroam and RestartMission add no failure,
        // though exit still shows LOSE.
        if (end == "lose") ctx.missionExtension.Exit();
        if (end == "exit") ctx.ExitToFreeroam();
        if (end == "restart") ctx.RestartMission();

        if (end == "restart")
        {
            Engine.Frame();
            // A restart goes back to InProgressState with the player at PlayerStart.
            Assert.True(Engine.RunUntil(() => ctx.state is InProgressState, 3f));
            Assert.Same(ctx, GMRewrite.currentMission);
            Assert.Equal(ctx.PlayerStart.position, ctx.Player.transform.position);
        }
        else
        {
            Assert.True(BackInFreeRoam(ctx));
            Assert.Equal("LOSE", UnityEngine.Object.FindObjectOfType<CenterScreenText>().GetComponent<Text>().text);
            Assert.Null(GMRewrite.currentMission);
        }
        // In every case there is no completion and the score of 1000 is unchanged.
        Assert.Equal((failures, 0, false, 1000), (ctx.FailureCount, ctx.CompletionCount, ctx.MissionCompleted, GMRewrite.GetScore()));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J37_FifthFailureOffersTheSkipWhichOnlyAPaidPurchaseGrants(bool paid)
    {
        // FailureCount starts at 4, so this loss is the fifth.
        MissionContext ctx = MissionScene.Build(c => { c.missionType = MissionType.MAINMISSION; c.FailureCount = 4; });
        int completed = 0;
        ctx.OnMissionCompleted.AddListener(() => completed++);
        Play(ctx);
        ctx.missionExtension.Exit();
        Assert.True(BackInFreeRoam(ctx));
        Engine.Frame();
        Assert.True(YesNoDialog.instance.IsShowing());
        // The skip prompt freezes the player until it is answered.
        Assert.False(ctx.Player.canMove);

        if (paid) UnityEngine.Purchasing.UnityPurchasing.PayNextPurchase();
        // YES always requests the SKIP_LEVEL_ID purchase, but only a paid purchase completes the
        // mission, fires the event once and switches to Night.
        MissionScene.Reply("YES");
        Engine.Run(2.5f);
        Assert.Equal(new[] { Purchaser.SKIP_LEVEL_ID }, UnityEngine.Purchasing.UnityPurchasing.purchases);
        Assert.True(ctx.Player.canMove);
        Assert.Equal((paid, paid ? 1 : 0), (ctx.MissionCompleted, completed));
        if (paid) Assert.Equal(1, DayNightManager.currentTimeOfDayID);
    }

    /// <summary>
    /// The third row is the tenth failure and is offered; the fourth failure of a main mission and
    /// the fifth of a race are not.
    /// </summary>
    [Theory]
    [InlineData(MissionType.MAINMISSION, 3, false)]
    [InlineData(MissionType.RACE, 4, false)]
    [InlineData(MissionType.MAINMISSION, 9, true)]
    public void J37_OnlyEveryFifthFailureOfAMainMissionOffersTheSkip(MissionType type, int failedBefore, bool offered)
    {
        UnityEngine.Advertisements.Advertisement.Initialize("ads", true);
        MissionContext ctx = MissionScene.Build(c => { c.missionType = type; c.FailureCount = failedBefore; });
        Play(ctx);
        ctx.missionExtension.Exit();
        Assert.True(BackInFreeRoam(ctx));
        Engine.Frame();
        Assert.Equal(offered, YesNoDialog.instance.IsShowing());
        // When a main mission's loss is not offered the skip, one ad shows; races show none.
        Assert.Equal(type == MissionType.MAINMISSION && !offered ? 1 : 0, UnityEngine.Advertisements.Advertisement.shows.Count);
    }

    [Fact]
    public void J38_SavedProgressComesBackAndReplaysEachCompletedMissionsEventOnce()
    {
        MissionContext[] Scene()
        {
            // Two missions: the first from Build and the second 50 units east.
            var m = new[] { MissionScene.Build(), MissionScene.Mission<MissionExtension>(c => c.transform.position = new Vector3(50, 1, 0)) };
            Make<MissionTracker>("MissionTracker", t => t.MainMissions = m);
            return m;
        }
        MissionContext[] before = Scene();
        (before[0].MissionCompleted, before[0].CompletionCount, before[0].FailureCount) = (true, 2, 3);
        before[1].FailureCount = 1;
        GMRewrite.SaveGame();

        // Reset with dataPath, then the scene is rebuilt and the saved game loaded into it.
        Engine.Reset(dataPath);
        MissionContext[] after = Scene();
        int[] events = new int[2];
        after[0].OnMissionCompleted.AddListener(() => events[0]++);
        after[1].OnMissionCompleted.AddListener(() => events[1]++);
        GMRewrite.ApplyLoadedProperties(GMRewrite.LoadGame());
        // Activation is called twice with time between; the event for mission 0 must still fire
        // only once.
        MissionTracker.instance.ActivateMissionsInOrder();
        Engine.Run(0.1f);
        MissionTracker.instance.ActivateMissionsInOrder();
        Engine.Run(0.1f);

        Assert.Equal((true, 2, 3), (after[0].MissionCompleted, after[0].CompletionCount, after[0].FailureCount));
        Assert.Equal((false, 0, 1), (after[1].MissionCompleted, after[1].CompletionCount, after[1].FailureCount));
        Assert.Equal(new[] { 1, 0 }, events);
        // Loading a completed mission also marks its intro and outro as seen.
        Assert.True(after[0].seenIntro && after[0].seenOutro);
    }

    static ComicLine Line(string text, ComicLine.character who, bool left, bool critical = false) =>
        new ComicLine { line = text, speaker = who, speakerOnLeft = left, critical = critical };

    /// <summary>
    /// Next and Back move one line. Skip stops at the critical third line, then at the last line.
    /// Next on the last line closes, restores time and runs the callback once.
    /// </summary>
    [Fact]
    public void J39_ComicDialoguePausesPagesAndRunsItsCallbackAtTheEnd()
    {
        MissionScene.Build();
        Engine.Frame();
        DialogueComic d = DialogueComic.instance;
        ExtraDialogue extra = Make<ExtraDialogue>("Talk", x => x.dialogue = new[] {
            Line("one", ComicLine.character.PUMP, true), Line("two", ComicLine.character.CHLOE, false),
            Line("three", ComicLine.character.GUS, true, critical: true), Line("four", ComicLine.character.PUMP, true),
            Line("five", ComicLine.character.CHLOE, false) });
        int finished = 0;
        extra.OnFinished.AddListener(() => finished++);
        // Shown returns side, speaker sprite name and text for the visible head, or an empty
        // string if neither head shows.
        string Shown() => d.headLeft.activeSelf ? "L:" + d.headLeft.GetComponent<Image>().sprite.name + ":" + d.textLeft.GetComponent<Text>().text
                        : d.headRight.activeSelf ? "R:" + d.headRight.GetComponent<Image>().sprite.name + ":" + d.textRight.GetComponent<Text>().text : "";

        extra.DisplayDialogue();
        Assert.Equal(0f, Time.timeScale);
        Assert.False(d.playContainer.activeSelf);
        Assert.True(d.buttonContainer.activeSelf);
        Assert.Equal("L:PUMP:one", Shown());
        d.Next();
        Assert.Equal("R:CHLOE:two", Shown());
        Assert.False(d.textLeft.transform.parent.gameObject.activeSelf);
        d.Back();
        Assert.Equal("L:PUMP:one", Shown());
        d.Skip();
        Assert.Equal("L:GUS:three", Shown());
        d.Skip();
        Assert.Equal("R:CHLOE:five", Shown());
        Assert.Equal(0, finished);
        d.Next();
        Assert.Equal("", Shown());
        Assert.Equal((1f, true, false, 1), (Time.timeScale, d.playContainer.activeSelf, d.buttonContainer.activeSelf, finished));
    }

    /// <summary>
    /// First gives 2, Second 1, Third 0 and Cancel −1. The button's method is invoked by reflection
    /// using its name.
    /// </summary>
    [Theory]
    [InlineData("First", 2)]
    [InlineData("Second", 1)]
    [InlineData("Third", 0)]
    [InlineData("Cancel", -1)]
    public void J39_ThreeChoiceDialogueReturnsTheChoice(string button, int choice)
    {
        MissionScene.Build();
        Engine.Frame();
        DialogueComic d = DialogueComic.instance;
        int got = -99;
        // The callback copies feedbackInt once a choice is made.
        d.DisplayDialogueFirstSecondThird(new[] { Line("pick", ComicLine.character.FRANK, true) }, 0, () => got = d.feedbackInt);
        Assert.Equal((0f, true, "pick"), (Time.timeScale, d.buttonContainer123.activeSelf, d.textLeft.GetComponent<Text>().text));
        typeof(DialogueComic).GetMethod(button).Invoke(d, null);
        Assert.Equal((choice, 1f, false, true), (got, Time.timeScale, d.buttonContainer123.activeSelf, d.playContainer.activeSelf));
    }

    [Fact]
    public void J39_OlderDialogueNamesTheSpeakerAndEndsWithItsAction()
    {
        Dialogue d = Make<Dialogue>("Dialogue", x =>
        {
            // Sizes the arrays to the number of speaker enum values, one slot per character.
            int n = Enum.GetValues(typeof(global::Line.character)).Length;
            x.headshotsLeft = new Sprite[n];
            x.textColor = new Color[n];
            x.playContainer = new GameObject("Play");
            x.textLeft = new GameObject("TextLeft", typeof(Text));
            x.textLeft.transform.SetParent(new GameObject("BoxLeft").transform);
            x.textRight = new GameObject("TextRight", typeof(Text));
            x.textRight.transform.SetParent(new GameObject("BoxRight").transform);
            x.headLeft = new GameObject("HeadLeft", typeof(Image));
            x.headRight = new GameObject("HeadRight", typeof(Image));
        });
        var lines = new[] {
            new global::Line { line = "hi", speaker = global::Line.character.PUMP, inflection = "angry", speakerOnLeft = true },
            new global::Line { line = "yo", speaker = global::Line.character.MAY, inflection = "" } };
        int done = 0;
        d.DisplayDialogue(lines, 0, () => done++);
        // The text reads as name, the inflection in parentheses, a colon and a line break, then
        // the line. An empty inflection drops the parentheses.
        Assert.Equal((0f, "PUMP (angry): \nhi"), (Time.timeScale, d.textRight.GetComponent<Text>().text));
        d.Next();
        Assert.Equal("MAY: \nyo", d.textLeft.GetComponent<Text>().text);
        d.Next();
        Assert.Equal((1f, 1, true), (Time.timeScale, done, d.playContainer.activeSelf));
        // A start index of 2 is past both lines, so the callback runs at once.
        d.DisplayDialogue(lines, 2, () => done++);
        Assert.Equal(2, done);
    }

    /// <summary>
    /// Reads an exposed mixer parameter; GetFloat's success result is ignored.
    /// </summary>
    static float Mixer(string name) { AudMgr.instance.mixer.GetFloat(name, out float v); return v; }

    /// <summary>
    /// Run 1 plays comic 1 with a callback; run 2 uses Replay. Each time the HUD hides, music and
    /// SFX drop to −80 and the voice plays, and closing restores 0 and runs the callback.
    /// </summary>
    [Fact]
    public void J40_ComicHidesTheGameMutesShowsItsPanelAndRunsItsCallbackOnClose()
    {
        MissionScene.Build();
        Engine.Frame();
        ComicManager comic = ComicCutsceneManager.instance.comicMan;
        GameObject hud = InputController.instance.GameplayContainer;
        Assert.False(comic.canvas.gameObject.activeSelf);
        int closed = 0;

        for (int run = 1; run <= 2; run++)
        {
            if (run == 1) ComicCutsceneManager.PlayComic(1, () => closed++);
            else ComicCutsceneManager.instance.Replay();
            // Runs 1.1 seconds, past the segment's 0.5-second start.
            Engine.Run(1.1f);
            Assert.False(hud.activeSelf);
            Assert.True(comic.canvas.gameObject.activeSelf);
            Assert.Equal("Intro2", comic.canvas.ComicPanel.sprite.name);
            Assert.Equal((-80f, -80f), (Mixer("MusicVolume"), Mixer("SFXVolume")));
            AudioSource voice = comic.audioQueues[1].source;
            Assert.True(voice.isPlaying);
            Assert.Equal("Intro2", voice.clip.name);

            MissionScene.Press(comic.nav.buttons[0]);
            Engine.Run(1.1f);
            Assert.Equal(run, closed);
            Assert.True(hud.activeSelf);
            Assert.False(comic.canvas.gameObject.activeSelf);
            Assert.False(voice.isPlaying);
            Assert.Equal((0f, 0f), (Mixer("MusicVolume"), Mixer("SFXVolume")));
        }
    }

    [Fact]
    public void J40_MissionIntroPlaysItsComicsInTurnButNotOnRestart()
    {
        // Sets up an intro of comics 0 and 1, played on entry.
        MissionContext ctx = MissionScene.Build(c => { c.playCutsceneIntro = true; c.introToPlay = new[] { 0, 1 }; });
        ComicManager comic = ComicCutsceneManager.instance.comicMan;
        MissionScene.Enter(ctx);
        Engine.Run(1.2f);
        Assert.Equal("Intro1", comic.canvas.ComicPanel.sprite.name);
        MissionScene.Press(comic.nav.buttons[0]);
        Engine.Run(0.5f);
        Assert.Equal("Intro2", comic.canvas.ComicPanel.sprite.name);
        // The mission waits until both intro comics are closed.
        Assert.False(ctx.state is InProgressState);
        MissionScene.Press(comic.nav.buttons[0]);
        Assert.True(Engine.RunUntil(() => ctx.state is InProgressState && Fader.status == Fader.FaderStatus.ENDFADE, 2f));
        Assert.False(comic.canvas.gameObject.activeSelf);

        // A restart reaches InProgressState without showing the comics again.
        ctx.RestartMission();
        Assert.True(Engine.RunUntil(() => ctx.state is InProgressState && Fader.status == Fader.FaderStatus.ENDFADE, 3f));
        Assert.False(comic.canvas.gameObject.activeSelf);
    }

    /// <summary>
    /// Each of 3, 2, 1 and START appears within 1.1 seconds and lasts at least 0.9, with a beep for
    /// the digits and raceStart for START. The action runs once START has shown for about a second.
    /// </summary>
    [Fact]
    public void J41_CountdownShowsThreeTwoOneStartThenActsAndTimedTextHides()
    {
        MissionScene.Build();
        CenterScreenText center = CenterScreenText.instance;
        Text text = center.GetComponent<Text>();
        int acted = 0;
        center.Countdown(() => acted++);
        foreach (string shown in new[] { "3", "2", "1", "START" })
        {
            Assert.True(Engine.RunUntil(() => text.text == shown, 1.1f));
            Assert.Equal(shown == "START" ? "raceStart" : "raceBeep", AudMgr.instance.SFXSource.clip.name);
            Assert.Equal(0, acted);
            Engine.Run(0.9f);
            Assert.Equal(shown, text.text);
        }
        Engine.Run(0.2f);
        Assert.Equal(1, acted);

        // Timed text stays for its 2 seconds, then clears to null and showing turns false.
        center.SetText("GO FETCH", 2f);
        Engine.Run(1.9f);
        Assert.Equal(("GO FETCH", true), (text.text, CenterScreenText.showing));
        Engine.Run(0.2f);
        Assert.Equal((null, false), (text.text, CenterScreenText.showing));
    }
}
