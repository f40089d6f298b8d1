using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A free-roam scene holding one mission, built as the scene file holds it: Fader, AudMgr (mixer and
/// sources), the HUD (InputController with joystick, bars, score), DialogueComic, CenterScreenText,
/// YesNoDialog, minimap, city population tracker, day/night (Day id 0, Night id 1), ground, the dog
/// (PlayerController, current character), an opponent (NPCController) and the mission: MissionContext
/// with its extension (TExt, added on the mission object), starts and ends, EnableThese/DisableThese,
/// race ring, and a MissionRehost trigger at the mission's place (GetRehost). Static game state a
/// mission reads is set afresh. Use it from a test deriving World:
///   var ctx = MissionScene.Build&lt;MyExtension&gt;(c => c.missionType = MissionType.MAINMISSION, ext => ...);
///   MissionScene.Enter(ctx);   // the dog walks into the trigger; then Engine.Run(...)
/// </summary>
public static class MissionScene
{
    public static MissionContext Build(Action<MissionContext> setup = null) => Build<MissionExtension>(setup);

    public static MissionContext Build<TExt>(Action<MissionContext> setup = null, Action<TExt> extSetup = null) where TExt : MissionExtension
    {
        GMRewrite.currentMission = null;
        GMRewrite.canChangeControl = true;
        GMRewrite.canSkipLevel = false;
        GMRewrite._controlMethod = GMRewrite._previousMethod = 0;
        GMRewrite.tutorialStaminaLost = true;
        Time.timeScale = 1;

        Make<Fader>("Fader", f => f.gameObject.AddComponent<Image>());
        Make<AudMgr>("AudMgr", a =>
        {
            a.mixer = new AudioMixer();
            a.BGMSource = new GameObject("BGM").AddComponent<AudioSource>();
            a.SFXSource = new GameObject("SFX").AddComponent<AudioSource>();
            a.UISource = new GameObject("UI").AddComponent<AudioSource>();
        });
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
            h.SoundSprites = h.MusicSprites = new Sprite[3];
            h.JumpButton = Ui<Button>("Jump", h.GameplayContainer);
            h.LanrilorButton = Ui<Button>("Lanrilor", h.GameplayContainer);
            h.CatchButton = Ui<Button>("Catch", h.GameplayContainer);
            h.DigButton = Ui<Button>("Dig", h.GameplayContainer);
            h.AttackButton = Ui<Button>("Attack", h.GameplayContainer);
            var pad = Ui<Image>("JoystickBase", h.GameplayContainer);
            h.Joystick = Ui<Joystick>("Joystick", pad.gameObject);
        });
        Make<DialogueComic>("DialogueComic", d =>
        {
            d.headshots = new Sprite[Enum.GetValues(typeof(ComicLine.character)).Length];
            d.mapFragments = new GameObject[0];
            d.playContainer = new GameObject("Play");
            d.buttonContainer = new GameObject("Buttons");
            d.buttonContainer123 = new GameObject("Buttons123");
            d.textLeft = Ui<Text>("TextLeft", new GameObject("BoxLeft")).gameObject;
            d.textRight = Ui<Text>("TextRight", new GameObject("BoxRight")).gameObject;
            d.textUpperRight = Ui<Text>("TextUpperRight", new GameObject("BoxUpperRight")).gameObject;
            d.headLeft = Ui<Image>("HeadLeft", null).gameObject;
            d.headRight = Ui<Image>("HeadRight", null).gameObject;
            d.headUpperRight = Ui<Image>("HeadUpperRight", null).gameObject;
            foreach (var go in new[] { d.buttonContainer, d.buttonContainer123, d.headLeft, d.headRight, d.headUpperRight,
                                       d.textLeft.transform.parent.gameObject, d.textRight.transform.parent.gameObject })
                go.SetActive(false);
        });
        Make<CenterScreenText>("CenterText", c => c.gameObject.AddComponent<Text>());
        Make<YesNoDialog>("YesNoDialog");
        Make<CityPopManTracker>("PopTracker", p => p.cityPopMans = new CityPopManTracker.PopTracker[0]);
        Make<DayNightManager>("DayNight", d =>
        {
            d.StreetLightMaterial = new Material(Shader.Find("Lamp"));
            d.TimeOfDayList.Add(new DayNightManager.TimeOfDay { id = 0, name = "Day", light = new GameObject("Sun"), peopleOn = true });
            d.TimeOfDayList.Add(new DayNightManager.TimeOfDay { id = 1, name = "Night", light = new GameObject("Moon"), lampsOn = true });
        });
        Make<Minimap2ElectricBoogaloo>("Minimap", m =>
        {
            m.gameObject.AddComponent<Camera>();
            Func<Minimap2ElectricBoogaloo.MinimapIconDefinition> icon = () => new Minimap2ElectricBoogaloo.MinimapIconDefinition
            { IconPrefab = Make<MinimapDot>("IconPrefab", dot => dot.gameObject.AddComponent<MeshRenderer>()).gameObject };
            m.playerIcon = icon(); m.opponentIcon = icon(); m.missionIcon = icon();
            m.raceIcon = icon(); m.chaseIcon = icon(); m.clueIcon = icon();
        });
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(1000, 1, 1000);
        ground.transform.position = new Vector3(0, -0.5f, 0);

        PlayerController dog = Make<PlayerController>("Dog", p =>
        {
            p.gameObject.AddComponent<Animator>();
            p.sniff = new GameObject("Sniff");
            p.digParticles = new GameObject("DigParticles").AddComponent<ParticleSystem>();
            p.transform.position = new Vector3(0, 1, -40);
        });
        GMRewrite.availableCharacters = new Entity[] { dog };
        GMRewrite.currentCharacter = dog;
        NPCController opponent = Make<NPCController>("Opponent", n =>
        {
            n.gameObject.AddComponent<Animator>();
            n.SetMovement(MovementBase.CreateIdle());
            n.transform.position = new Vector3(30, 1, 30);
        });

        var ring = new GameObject("RaceRing");
        MissionContext ctx = Make<MissionContext>("Mission", c =>
        {
            c.transform.position = new Vector3(0, 1, 0);
            c.missionExtension = c.gameObject.AddComponent<TExt>();
            c.Opponent = opponent;
            c.PlayerStart = Point("PlayerStart", new Vector3(10, 1, 10));
            c.OpponentStart = Point("OpponentStart", new Vector3(12, 1, 10));
            c.PlayerEnd = Point("PlayerEnd", new Vector3(-10, 1, -10));
            c.OpponentEnd = Point("OpponentEnd", new Vector3(-12, 1, -10));
            c.EnableThese = new[] { new GameObject("MissionProps") };
            c.EnableThese[0].SetActive(false);
            c.DisableThese = new[] { new GameObject("FreeRoamProps") };
            c.RaceRing = ring;
            c.BonesReward = 500;
            c.BonesRepeatReward = 100;
            c.WinMessage = "WIN";
            c.LoseMessage = "LOSE";
            c.introToPlay = c.outroToPlay = new int[0];
            c.dialogue = c.outroDialog = new ComicLine[0];
            setup?.Invoke(c);
        });
        extSetup?.Invoke((TExt)ctx.missionExtension);
        Make<MissionRehost>("MissionTrigger", r =>
        {
            r.transform.position = ctx.transform.position;
            var box = r.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4, 4, 4);
            r.context = ctx;
            r.RaceRing = ring;
        });
        return ctx;
    }

    /// <summary>The dog walks into the mission's trigger (one frame runs the physics step).</summary>
    public static void Enter(MissionContext ctx)
    {
        GMRewrite.currentCharacter.transform.position = GetRehost(ctx).transform.position;
        Engine.Frame();
    }

    public static MissionRehost GetRehost(MissionContext ctx) =>
        UnityEngine.Object.FindObjectsOfType<MissionRehost>().First(r => r.context == ctx);

    /// <summary>Presses a YesNoDialog reply by its text, as a touch would (down, one frame, up).</summary>
    public static void Reply(string text)
    {
        var button = UnityEngine.Object.FindObjectsOfType<YNDButton>().First(b => b.name == text);
        button.OnPointerDown(new PointerEventData(null));
        Engine.Frame();
        if (button) button.OnPointerUp(new PointerEventData(null));
    }

    static T Make<T>(string name, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    static T Ui<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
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
}
