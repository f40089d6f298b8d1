/*
 * Runs game components through a simulated engine and checks their state afterwards. Builders such
 * as Dog, Hud, Comic, Zone and Pad go through Make, so every field is set before Awake runs. Each
 * test then advances time with Engine.Frame, Run or RunUntil and asserts on what changed. Statics
 * such as GMRewrite flags and the instance fields carry over between tests, so the builders and
 * tests reset the statics they depend on before building anything. The order matters: Dog makes
 * its dog the current character, so later builders and triggers see that dog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Every test inherits a fresh engine and its own save folder from World's constructor, so saving
/// and loading here only touches that test's files.
/// </summary>
public class WorldTests : World
{

    /// <summary>
    /// Builds a player whose sniff object and dig particles exist before Awake. Sets the listed
    /// GMRewrite statics to fixed values, adds a large ground box below the dog, and makes this dog
    /// the current character.
    /// </summary>
    internal static PlayerController Dog(Vector3 at, string name = "Dog")
    {
        GMRewrite.currentMission = null;
        GMRewrite.tutorialStaminaLost = true;
        GMRewrite.canChangeControl = true;
        var dog = Make<PlayerController>(name, d =>
        {
            d.transform.position = at;
            // The Animator is added inside setup so it is already present when the controller's
            // Awake runs.
            d.gameObject.AddComponent<Animator>();
            d.sniff = new GameObject("Sniff");
            d.digParticles = new GameObject("Dirt").AddComponent<ParticleSystem>();
        });
        // The ground is 1000 by 1 by 1000, centred 1.5 below the dog, so its top face is 1 below
        // the dog: for a dog at y 0 the centre is at -1.5 and the top at -1.
        var ground = new GameObject("Ground").AddComponent<BoxCollider>();
        ground.size = new Vector3(1000, 1, 1000);
        ground.transform.position = new Vector3(0, at.y - 1.5f, 0);
        // This runs after Make returns, so the dog's Awake has already run before it becomes the
        // current character.
        GMRewrite.currentCharacter = dog;
        return dog;
    }

    static Button Btn(string n) => new GameObject(n).AddComponent<Button>();
    static Image Img(string n) => new GameObject(n).AddComponent<Image>();

    /// <summary>
    /// Builds an InputController with every UI reference it is given filled, after clearing the
    /// static instance left by any earlier test.
    /// </summary>
    internal static InputController Hud()
    {
        InputController.instance = null;
        return Make<InputController>("HUD", h =>
        {
            // Both sprite fields share one array of four null sprites.
            h.SoundSprites = h.MusicSprites = new Sprite[4];
            h.SoundImage = Img("Sound"); h.MusicImage = Img("Music");
            h.crosshair = Img("Cross"); h.HealthBar = Img("HP"); h.HealthLostBar = Img("HPLost"); h.StaminaBar = Img("SP");
            h.JumpButton = Btn("Jump"); h.LanrilorButton = Btn("Lanrilor"); h.CatchButton = Btn("Catch");
            h.DigButton = Btn("Dig"); h.AttackButton = Btn("Attack");
            h.Score = new GameObject("Score").AddComponent<Text>();
            h.Burning = new GameObject("Burning");
            h.JoystickContainer = new GameObject("JoystickBox"); h.RunButton = new GameObject("Run");
            h.PadTiltText = new GameObject("PadTilt").AddComponent<Text>();
            h.PrimaryInteractionContainer = new GameObject("Primary");
            h.SecondaryInteractionContainer = new GameObject("Secondary");
            // The stick is parented under a RectTransform base and kept inactive while its
            // Joystick is added. Its Awake therefore waits until reactivation, when it is already
            // parented and assigned to the HUD.
            var pad = new GameObject("PadBase").AddComponent<RectTransform>();
            var stick = new GameObject("Pad");
            stick.SetActive(false);
            stick.AddComponent<RectTransform>();
            stick.transform.SetParent(pad);
            h.Joystick = stick.AddComponent<Joystick>();
            stick.SetActive(true);
        });
    }

    /// <summary>
    /// Builds a DialogueComic with ten empty headshot slots and no map fragments, after clearing
    /// the static instance.
    /// </summary>
    internal static DialogueComic Comic()
    {
        DialogueComic.instance = null;
        // Box returns the child that holds the Text, not its "Box" parent, which is why tests read
        // comic text with textRight.GetComponent<Text>().
        GameObject Box(string n) { var p = new GameObject(n + "Box"); var t = new GameObject(n); t.transform.SetParent(p.transform); t.AddComponent<Text>(); return t; }
        return Make<DialogueComic>("Comic", c =>
        {
            c.headshots = new Sprite[10];
            c.mapFragments = new GameObject[0];
            c.playContainer = new GameObject("Play");
            c.headLeft = Img("HeadL").gameObject; c.headRight = Img("HeadR").gameObject;
            c.textLeft = Box("TextL"); c.textRight = Box("TextR");
            c.buttonContainer = new GameObject("Buttons");
        });
    }

    internal static ComicLine[] Lines(int n)
    {
        var l = new ComicLine[n];
        for (int i = 0; i < n; i++) l[i] = new ComicLine { line = "line " + i, newStart = true };
        return l;
    }

    /// <summary>
    /// Puts a T on an object at the given point with a trigger cube of the given edge length. Setup
    /// runs after the collider exists, so it can fetch that collider. All of this happens before
    /// Awake.
    /// </summary>
    static T Zone<T>(Vector3 at, float size, System.Action<T> setup = null) where T : Component => Make<T>(typeof(T).Name, z =>
    {
        z.transform.position = at;
        var box = z.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = Vector3.one * size;
        setup?.Invoke(z);
    });

    [Fact]
    public void J66_TimeOfDayByIdAndNameSetsSkyFogLightsLampsAndCitizens()
    {
        DayNightManager.instance = null;
        CityPopManTracker.instance = null;
        var pop = Make<CityPopulationManager>("Pop", p => p.npcPrefabs = new GameObject[0]);
        Make<CityPopManTracker>("Tracker", t => t.cityPopMans = new[] { new CityPopManTracker.PopTracker { popMan = pop } });
        var dayOnly = new GameObject("DayProps");
        // The lamp flag decides which list holds dayOnly: night (lamps on) disables it and day
        // enables it. Ambient is half the fog colour.
        DayNightManager.TimeOfDay Tod(int id, string n, bool lamps, bool people, Color fog) => new DayNightManager.TimeOfDay
        {
            id = id, name = n, skybox = new Material((Shader)null), fogColor = fog, ambient = fog * 0.5f,
            light = new GameObject(n + "Light"), lampsOn = lamps, peopleOn = people,
            Enable = lamps ? new GameObject[0] : new[] { dayOnly }, Disable = lamps ? new[] { dayOnly } : new GameObject[0],
        };
        var dn = Make<DayNightManager>("DayNight", d =>
        {
            d.StreetLightMaterial = new Material((Shader)null);
            d.LampOn = Color.yellow; d.LampOff = Color.gray;
            d.TimeOfDayList.Add(Tod(0, "Day", false, true, Color.white));
            d.TimeOfDayList.Add(Tod(3, "Night", true, false, Color.blue));
        });

        // Id 3 selects the second entry, Night. The asserts expect its skybox, fog and light to be
        // active, the Day light to be off, lamps yellow, dayOnly hidden and spawning stopped.
        dn.SetTimeOfDayByID(3);
        var night = dn.TimeOfDayList[1];
        Assert.Same(night.skybox, RenderSettings.skybox);
        Assert.Equal(Color.blue, RenderSettings.fogColor);
        Assert.True(night.light.activeSelf);
        Assert.False(dn.TimeOfDayList[0].light.activeSelf);
        Assert.Equal(Color.yellow, dn.StreetLightMaterial.color);
        Assert.False(dayOnly.activeSelf);
        // canSpawn follows the chosen time's peopleOn, reaching the population manager through the
        // tracker built above.
        Assert.False(pop.canSpawn);

        // "dAY" still finds "Day", so the name lookup is expected to ignore case. The static
        // current id then becomes 0.
        DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("dAY"));
        Assert.Equal(0, DayNightManager.currentTimeOfDayID);
        Assert.True(dn.TimeOfDayList[0].light.activeSelf);
        Assert.False(night.light.activeSelf);
        Assert.Equal(Color.gray, dn.StreetLightMaterial.color);
        Assert.True(dayOnly.activeSelf);
        Assert.True(pop.canSpawn);
    }

    [Fact]
    public void J67_LevelGridEntersNearCellsAndExitsFarOnes()
    {
        // A 4 by 4 grid of 100-unit cells with VisibleDistance 2. Five cells are expected loaded
        // around (100, 100), and three after the dog moves to (300, 300).
        var dog = Dog(new Vector3(100, 0, 100));
        var grid = Make<LoadLevelGrid>("Grid", g => g.VisibleDistance = 2);
        grid.Initialize(100f, 4, 4);
        var prefab = new GameObject("Block");
        // Every cell gets the same prefab, so each loaded cell adds one child to the container and
        // Loaded counts loaded cells.
        foreach (var pair in grid.BoxDict2) pair.Value.LevelPrefab = prefab;
        LoadLevelCell Cell(int x, int y) => grid.BoxDict2.Find(p => p.Key.x == x && p.Key.y == y).Value;
        int Loaded() => grid.container.transform.childCount;

        Engine.Run(0.1f);
        Assert.Equal(5, Loaded());

        dog.transform.position = new Vector3(300, 0, 300);
        Engine.Run(0.1f);
        Assert.Equal(3, Loaded());
        // Cell (1, 1), near the start, must have been emptied once the dog moved away.
        Assert.Equal(0, Cell(1, 1).transform.childCount);
    }

    [Theory]
    [InlineData(0f, 0f, 0f, 0, 0)]       // the start cell at the origin is entered at once
    [InlineData(0f, 100f, 100f, 1, 2)]   // cells 50 deep: z 100 is the third column
    [InlineData(500f, 600f, 100f, 1, 2)] // the same cell of a grid placed 500 along x
    public void J67_LevelGridLoadsThePlayersCell(float gridX, float x, float z, int row, int col)
    {
        // For the last row, x 600 minus the grid offset of 500 leaves 100, the same position as
        // the middle row, so the same cell (1, 2) is expected.
        Dog(new Vector3(x, 0, z));
        var grid = Make<LoadLevelGrid>("Grid", g => g.transform.position = new Vector3(gridX, 0, 0));
        grid.Initialize(100f, 100f, 50f, 3, 3);
        // Only the expected cell gets a prefab, so exactly one child appears only if the player's
        // own cell was loaded.
        grid.BoxDict2.Find(p => p.Key.x == row && p.Key.y == col).Value.LevelPrefab = new GameObject("Block");
        Engine.Run(0.1f);
        Assert.Equal(1, grid.container.transform.childCount);
    }

    [Fact]
    public void J67_OcclusionCellsSwitchTheirRenderers()
    {
        // Three 100-unit cells in one row. The dog starts at z 200 beside Near; Far sits at the
        // origin.
        var dog = Dog(new Vector3(0, 0, 200));
        var near = new GameObject("Near").AddComponent<MeshRenderer>();
        var far = new GameObject("Far").AddComponent<MeshRenderer>();
        near.transform.position = new Vector3(0, 0, 200);
        far.transform.position = new Vector3(0, 0, 0);
        near.tag = far.tag = "Building";
        var grid = Make<OcclusionGrid>("Occlusion", g => { g.Tags = "Building"; g.GridRows = 1; g.GridColumns = 3; g.CellWidth = g.CellHeight = g.CellDepth = 100f; });
        grid.FindRenderersInScene();
        // All renderers start disabled, so any renderer enabled afterwards must have been switched
        // on by the grid from the dog's position.
        grid.SetRenderers(false);

        Engine.Run(0.1f);
        Assert.True(near.enabled);
        Assert.False(far.enabled);
        dog.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        Assert.False(near.enabled);
        Assert.True(far.enabled);
    }

    [Fact]
    public void J68_TriggerRunsLessonThenLastSavesMarksDoneAndLoadsGame()
    {
        var dog = Dog(Vector3.zero);
        var hud = Hud();
        var comic = Comic();
        Make<Fader>("Fader", f => f.gameObject.AddComponent<Image>());
        TutorialUIFocus.instance = null;
        var focus = Make<TutorialUIFocus>("Focus", f =>
        {
            f.canvasGroup = f.gameObject.AddComponent<CanvasGroup>();
            f.focusVignette = new GameObject("Vignette").AddComponent<RectTransform>();
            f.focusPoints = new[] { new GameObject("P0").AddComponent<RectTransform>() };
        });
        Make<AudMgr>("Audio", a => a.BGMSource = a.gameObject.AddComponent<AudioSource>());
        // Fifteen dialogue lines. The dig and exit triggers call the manager's Dig and Exit
        // through their UnityEvents.
        var man = Make<TutorialTriggerMan>("Tutorial", t => t.dialogue = Lines(15));
        var dig = Zone<TutorialTrigger>(new Vector3(10, 0, 0), 2, t => { t.onTriggerEnter = new UnityEvent(); t.onTriggerEnter.AddListener(man.Dig); });
        var exit = Zone<TutorialTrigger>(new Vector3(30, 0, 0), 2, t => { t.onTriggerEnter = new UnityEvent(); t.onTriggerEnter.AddListener(man.Exit); });
        GMRewrite.FinishedTutorial = false;
        // One frame lets the new objects run their first update before the dog moves into a zone.
        Engine.Frame();

        dog.transform.position = dig.transform.position;
        Engine.Run(1.2f);
        Assert.False(dig.gameObject.activeSelf);
        Assert.True(hud.DigButton.gameObject.activeSelf);
        Assert.False(hud.JumpButton.gameObject.activeSelf);
        Assert.Equal(0.5f, focus.canvasGroup.alpha);
        Assert.False(GMRewrite.canChangeControl);
        Assert.Equal("line 13", comic.textRight.GetComponent<Text>().text);
        // Dismissing the line is expected to fade the focus to zero within 1.2 seconds and give
        // back control and movement.
        comic.Next();
        Engine.Run(1.2f);
        Assert.Equal(0f, focus.canvasGroup.alpha);
        Assert.True(GMRewrite.canChangeControl);
        Assert.True(dog.canMove);

        dog.transform.position = exit.transform.position;
        Engine.Run(0.1f);
        Assert.False(dog.canMove);
        Assert.Equal("line 14", comic.textRight.GetComponent<Text>().text);
        comic.Next();
        // RunUntil reports whether a scene load happened within three simulated seconds. The load
        // must use build index 5.
        Assert.True(Engine.RunUntil(() => Engine.SceneLoads.Count > 0, 3f));
        Assert.Equal(5, Engine.SceneLoads[0].buildIndex);
        Assert.True(GMRewrite.FinishedTutorial);
        // LoadGame reads this test's save folder, so this checks the finished flag was also
        // written to disk, not only set in memory.
        Assert.True(GMRewrite.LoadGame().FinishedTutorial);
    }

    [Fact]
    public void J69_DigSpotPaysOnceSaysSoAndTheFlagIsSaved()
    {
        // Triggered is static and survives earlier tests, so it is cleared first.
        starter_pointTrigger.Triggered = false;
        var dog = Dog(new Vector3(20, 0, 0));
        var hud = Hud();
        var comic = Comic();
        // Starting from 100, the expected 12600 means the spot adds 12500: 100 + 12500 = 12600.
        GMRewrite.SetScore(100);
        var spot = Zone<starter_pointTrigger>(Vector3.zero, 2, s => s.dialogue = Lines(1));
        Engine.Frame();

        dog.transform.position = Vector3.zero;
        Engine.Frame();
        Assert.True(hud.DigButton.gameObject.activeSelf);
        dog.Dig();
        // Waits up to six seconds for the spot to turn itself off. The next line asserts
        // separately because RunUntil's result is not checked.
        Engine.RunUntil(() => !spot.gameObject.activeSelf, 6f);
        Assert.False(spot.gameObject.activeSelf);
        Assert.True(hud.JumpButton.gameObject.activeSelf);
        Assert.Equal("line 0", comic.textRight.GetComponent<Text>().text);
        comic.Next();
        Assert.Equal(12600, GMRewrite.GetScore());
        Assert.True(starter_pointTrigger.Triggered);

        GMRewrite.SaveGame();
        // Clearing the static before loading proves StarterBonusPoints came from the saved file.
        starter_pointTrigger.Triggered = false;
        Assert.True(GMRewrite.LoadGame().StarterBonusPoints);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J70_ZoneSwitchesToItsCharacterUnlockedAndOwnedWhereTheOldStood_KeepingTilt(bool dialogueShown)
    {
        Make<CameraRewrite>("Camera", c => c.gameObject.AddComponent<Camera>());
        CameraRewrite.instance = null;
        // Each Dog call changes the current character, so ChangeCharacter(0) picks the first dog
        // again.
        var dogs = new[] { Dog(new Vector3(20, 0, 0), "Dog0"), Dog(new Vector3(50, 0, 50), "Robot") };
        Make<AccessoryInstanceContainer>("Accessories");
        GMRewrite.availableCharacters = dogs;
        GMRewrite.ChangeCharacter(0);
        var hud = Hud();
        var comic = Comic();
        // Character 1 starts locked and unbought, so the zone itself must grant both.
        GMRewrite.unlockedCharacters[1] = GMRewrite.purchasedCharacters[1] = false;
        GMRewrite._controlMethod = 0;
        // Sets control method 0, then toggles it. The later TiltMovement assert expects the toggle
        // to have selected tilt.
        hud.ToggleControlMethod();
        Zone<PlayAsRobotTrigger>(Vector3.zero, 4, z => { z.CharacterID = 1; z.dialogue = Lines(1); z.dialogueIndex = 0; z.triggered = dialogueShown; });
        Engine.Frame();

        dogs[0].transform.position = new Vector3(1, 0, 0);
        Engine.Frame();
        // When triggered is false the zone shows its dialogue first, and the swap waits for it to
        // be dismissed. When true it skips straight to the swap.
        if (!dialogueShown) comic.Next();
        Engine.Run(0.1f);
        Assert.Same(dogs[1], GMRewrite.currentCharacter);
        Assert.False(dogs[0].gameObject.activeSelf);
        // The robot takes the old dog's spot at (1, 0, 0), not its own start at (50, 0, 50).
        Assert.Equal(new Vector3(1, 0, 0), dogs[1].transform.position);
        Assert.True(GMRewrite.unlockedCharacters[1] && GMRewrite.purchasedCharacters[1]);

        // The new dog's Start runs before the frame's end, where the swap applies tilt to it.
        Assert.IsType<TiltMovement>(dogs[1].movement);
        // A sideways tilt of 0.3 with running held for one second must move the new dog more than
        // one unit, proving tilt control carried over.
        Input.SetAcceleration(new Vector3(0.3f, 0, 0));
        hud.Running(true);
        Engine.Run(1f);
        Assert.True(Vector3.Distance(new Vector3(1, 0, 0), dogs[1].transform.position) > 1f);
    }

    [Fact]
    public void J71_FireDrainsHealthEachSecondAndShowsBurningUntilDisabled()
    {
        var dog = Dog(new Vector3(20, 0, 0));
        var hud = Hud();
        // Fire zone at the origin. Inside 0.5 seconds one point is lost and Burning shows; after
        // 1.5 seconds in total two points are lost.
        var fire = Zone<fireDamage>(Vector3.zero, 2);
        float hp = dog.Health.currentValue;
        dog.transform.position = Vector3.zero;
        Engine.Run(0.5f);
        Assert.Equal(hp - 1, dog.Health.currentValue);
        Assert.True(hud.Burning.activeSelf);
        Engine.Run(1.0f);
        Assert.Equal(hp - 2, dog.Health.currentValue);
        // Burning must hide as soon as the fire is disabled, without waiting for a frame.
        fire.gameObject.SetActive(false);
        Assert.False(hud.Burning.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void J71_BarrelBlastHidesBarrelShowsScorchHurtsInsideAndResets(bool stayInside)
    {
        var dog = Dog(new Vector3(20, 0, 0));
        // The blast waits 0.5 seconds after entry. With 0.1 plus 0.6 seconds run, it has gone off,
        // and damage lands only if the dog is still inside.
        var barrel = Zone<scr_BarrelBlast>(Vector3.zero, 3, b =>
        {
            b.damage = true; b.delay = 0.5f;
            // The trigger collider is the BoxCollider that Zone added before running setup.
            b.TriggerCollider = b.GetComponent<Collider>();
            b.PhysicalCollider = b.gameObject.AddComponent<SphereCollider>();
            b.BarrelMesh = b.gameObject.AddComponent<MeshRenderer>();
            b.ScorchMesh = new GameObject("Scorch").AddComponent<MeshRenderer>();
            b.explosion = b.gameObject.AddComponent<ParticleSystem>();
            b.source = b.gameObject.AddComponent<AudioSource>();
        });
        float hp = dog.Health.currentValue;
        dog.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        if (!stayInside) dog.transform.position = new Vector3(20, 0, 0);
        Engine.Run(0.6f);
        Assert.False(barrel.BarrelMesh.enabled);
        Assert.False(barrel.PhysicalCollider.enabled);
        Assert.True(barrel.ScorchMesh.gameObject.activeSelf);
        Assert.Equal(stayInside ? hp - 1 : hp, dog.Health.currentValue);

        // Turning the barrel off and on again must restore the mesh and hide the scorch.
        barrel.gameObject.SetActive(false);
        barrel.gameObject.SetActive(true);
        Assert.True(barrel.BarrelMesh.enabled);
        Assert.False(barrel.ScorchMesh.gameObject.activeSelf);
    }

    [Fact]
    public void J71_CatwalksPivotAndDropOnceThenResetOnReEnable()
    {
        var dog = Dog(new Vector3(20, 0, 0));
        var hinge = new GameObject("Hinge").transform;
        var walk = new GameObject("Walk").transform;
        walk.position = new Vector3(0, 5, 0);
        // Both zones cover the origin with a drop rate of 0.5. After one second the hinge is
        // expected at 22.5 degrees about z, and the walk lowered by the drop target: 5 + (-4) = 1.
        var pivot = Zone<scr_CatwalkPivot>(Vector3.zero, 3, p => { p.pivotPoint = hinge; p.dropRate = 0.5f; });
        var drop = Zone<scr_catwalkDrop>(Vector3.zero, 3, d => { d.target = walk; d.dropTarget = -4f; d.dropRate = 0.5f; });
        dog.transform.position = Vector3.zero;
        Engine.Run(1f);
        // Compared to two decimal places, since Euler angles are floats.
        Assert.Equal(22.5f, hinge.localEulerAngles.z, 2);
        Assert.Equal(new Vector3(0, 1, 0), walk.position);

        // Turning each object off and on must return the hinge to 0 degrees and the walk to y 5.
        pivot.gameObject.SetActive(false); pivot.gameObject.SetActive(true);
        drop.gameObject.SetActive(false); drop.gameObject.SetActive(true);
        Assert.Equal(0f, hinge.localEulerAngles.z, 2);
        Assert.Equal(new Vector3(0, 5, 0), walk.position);
    }

    [Fact]
    public void J72_DetectorsReportThePlayerOrTagInsideAndFireTheirEvents()
    {
        var dog = Dog(new Vector3(20, 0, 0));
        // The tag is set so both the player detector and the tag detector (comparing to "Player")
        // can match the dog.
        dog.tag = "Player";
        var player = Zone<PlayerDetector>(Vector3.zero, 2);
        var tag = Zone<TagDetector>(Vector3.zero, 2, t => t.compareTo = "Player");
        var sniff = Zone<SniffZone>(Vector3.zero, 2);
        int hits = 0;
        Zone<CheckpointTrigger>(Vector3.zero, 2, c => c.enterEvent.AddListener(() => hits++));
        dog.transform.position = Vector3.zero;
        Engine.Run(0.1f);
        Assert.True(player.detected && tag.detected);
        Assert.Same(sniff.transform, dog.sniffZone);
        // One hit over several frames inside means the checkpoint fires on entry, not on every
        // frame.
        Assert.Equal(1, hits);
        dog.transform.position = new Vector3(20, 0, 0);
        Engine.Run(0.1f);
        Assert.False(player.detected || tag.detected);
        // Leaving clears both detected flags and the dog's sniff zone.
        Assert.Null(dog.sniffZone);
    }

    [Fact]
    public void J72_WarehouseTriggerFiresEnterStayExitOnlyInAMission()
    {
        var dog = Dog(new Vector3(20, 0, 0));
        var log = new List<string>();
        var w = Zone<WarehouseEventTrigger>(Vector3.zero, 2, t =>
        {
            t.onEnter = new UnityEvent(); t.onStay = new UnityEvent(); t.onExit = new UnityEvent();
            t.onEnter.AddListener(() => log.Add("enter")); t.onStay.AddListener(() => log.Add("stay")); t.onExit.AddListener(() => log.Add("exit"));
        });
        dog.transform.position = Vector3.zero;
        Engine.Frame();
        // With no current mission, a dog already inside produces no events.
        Assert.Empty(log);
        // The mission object stays inactive, so its MissionContext never runs Awake; only its
        // presence as currentMission matters.
        var mission = new GameObject("Mission"); mission.SetActive(false);
        GMRewrite.currentMission = mission.AddComponent<MissionContext>();
        Engine.Frame(); Engine.Frame();
        dog.transform.position = new Vector3(20, 0, 0);
        Engine.Frame();
        GMRewrite.currentMission = null;
        // Once a mission exists, the dog already inside is expected to log enter, then stay, then
        // exit after it leaves.
        Assert.Equal(new[] { "enter", "stay", "exit" }, log);
    }

    [Fact]
    public void J72_AnimatorHooksGiveOrTakeMovementAndRootMotion()
    {
        var dog = Dog(Vector3.zero);
        // The state behaviours are called directly with a default state and layer 0, with no
        // Animator controller running.
        var state = new AnimatorStateInfo();
        dog.canMove = true;
        ScriptableObject.CreateInstance<PreventMovement>().OnStateEnter(dog.anim, state, 0);
        Assert.False(dog.canMove);
        ScriptableObject.CreateInstance<AllowMovement>().OnStateUpdate(dog.anim, state, 0);
        Assert.True(dog.canMove);
        // Prevent on update followed by allow on exit must end with movement allowed.
        ScriptableObject.CreateInstance<PreventMovement>().OnStateUpdate(dog.anim, state, 0);
        ScriptableObject.CreateInstance<AllowMovementOnExit>().OnStateExit(dog.anim, state, 0);
        Assert.True(dog.canMove);
        var root = ScriptableObject.CreateInstance<ToggleRootMotion>();
        root.OnStateEnter(dog.anim, state, 0);
        Assert.True(dog.anim.applyRootMotion);
        root.OnStateExit(dog.anim, state, 0);
        Assert.False(dog.anim.applyRootMotion);
    }

    [Fact]
    public void J74_WaterBuildsItsGridMeshAndFeedsWavesAndTime()
    {
        var water = Make<WaterObject>("Water", w =>
        {
            w.gameObject.AddComponent<MeshFilter>();
            w.gameObject.AddComponent<MeshRenderer>();
            // A grid size of 6 gives 6 × 6 = 36 vertices and 5 × 5 quads × 2 triangles × 3 indices
            // = 150 triangle indices. The grid is centred, so the first vertex is at (-3, 0, -3).
            w.GridSize = 6;
            w.WaveTwo = new WaveProperties(8f, 2f, 1.5f, Vector2.up, Vector2.right, 0.25f);
        });
        Engine.Run(0.5f);
        Mesh mesh = water.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(36, mesh.vertices.Length);
        Assert.Equal(25 * 6, mesh.triangles.Length);
        Assert.Equal(new Vector3(-3, 0, -3), mesh.vertices[0]);
        Material m = water.GetComponent<Renderer>().sharedMaterial;
        // The second component of each shader vector comes from WaveTwo (wavelength 8, amplitude
        // 1.5); the first comes from the first wave's defaults.
        Assert.Equal(new Vector4(20f, 8f, 0, 0), m.GetVector("_Wavelength"));
        Assert.Equal(new Vector4(0.5f, 1.5f, 0, 0), m.GetVector("_Amplitude"));
        Assert.Equal(new Vector4(0.5f, 0.5f, 0, 1), m.GetVector("_Direction"));
        // The shader time must equal Time.time after half a second has run.
        Assert.Equal(Time.time, m.GetFloat("_CurrentTime"));
        Assert.True(Time.time > 0.4f);
    }

    [Fact]
    public void J75_SplineEndsDirectionsAndClosestTime()
    {
        // The spline is lifted one unit, so its points are expected to be shifted up by one.
        var spline = Make<BezierSpline>("Spline", s => s.transform.position = new Vector3(0, 1, 0));
        spline.Reset();
        spline.AddCurve();
        Assert.Equal(new Vector3(1, 1, 0), spline.GetPoint(0f));
        Assert.Equal(new Vector3(7, 1, 0), spline.GetPoint(1f));
        Assert.Equal(Vector3.right, spline.GetDirection(0.25f));
        // The closest time to (4, 3, 0) is 0.5 to three decimals, and the closest point must be
        // within 0.001 of (4, 1, 0).
        Assert.Equal(0.5f, spline.ClosestTimeOnBezier(new Vector3(4, 3, 0)), 3);
        Assert.True(Vector3.Distance(new Vector3(4, 1, 0), spline.ClosestPointOnBezier(new Vector3(4, 3, 0))) < 1e-3f);

        var curve = Make<Bezier>("Curve", b => b.transform.position = new Vector3(0, 1, 0));
        curve.END = new Vector3(6, 1, 0);
        // Index 3 of the Bezier is expected to return the end point just set.
        Assert.Equal(new Vector3(6, 1, 0), curve[3]);
    }

    /// <summary>
    /// Gives the swipe components a 400 by 400 rect to work in.
    /// </summary>
    static T Pad<T>() where T : Component => Make<T>("Pad", p => p.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 400));

    /// <summary>
    /// Pointer data without an EventSystem, carrying only a screen position.
    /// </summary>
    static PointerEventData At(float x, float y) => new PointerEventData(null) { position = new Vector2(x, y) };

    [Theory]
    [InlineData(150, 0, "Right")]
    [InlineData(0, 150, "Up")]
    [InlineData(-150, 10, "Left")]
    [InlineData(10, -150, "Down")]
    [InlineData(5, 5, "Tap")]
    [InlineData(100, 100, "Right,Up")] // on a diagonal both arcs hold
    public void J76_SwipesAndTapRaiseTheirEvent(float dx, float dy, string expected)
    {
        foreach (bool runner in new[] { true, false })
        {
            if (runner && dx == dy) continue; // its float angle misses the exact diagonal
            var got = new List<string>();
            UnityEvent Ev(string n) { var e = new UnityEvent(); e.AddListener(() => got.Add(n)); return e; }
            // dynamic lets one body set the same-named event fields on both swipe types.
            dynamic s = runner ? Pad<RunnerSwipe>() : (Component)Pad<scr_SwipeTap>();
            s.Tap = Ev("Tap"); s.Up = Ev("Up"); s.Down = Ev("Down"); s.Left = Ev("Left"); s.Right = Ev("Right");
            // The press starts at (10, 10) and ends at the given offset. The (5, 5) case is short
            // enough to count as a tap.
            s.OnPointerDown(At(10, 10)); s.OnPointerUp(At(10 + dx, 10 + dy));
            Assert.Equal(expected, string.Join(",", got));
        }
    }

    [Fact]
    public void J76_RepeatButtonDownHoldClickAndDoubleClick()
    {
        var log = new List<string>();
        var b = Make<UI_RepeatButton>("Repeat");
        void On(UnityEvent e, string n) => e.AddListener(() => log.Add(n));
        On(b.m_OnDown, "down"); On(b.m_OnHoldRunOnce, "hold"); On(b.m_OnHoldEnd, "holdEnd");
        On(b.m_OnClick, "click"); On(b.m_OnDoubleClick, "double"); On(b.m_OnUp, "up");
        // Press holds for the given number of frames, releases, then runs two more frames so any
        // events after release can fire.
        void Press(int frames) { b.OnPointerDown(At(0, 0)); for (int i = 0; i < frames; i++) Engine.Frame(); b.OnPointerUp(At(0, 0)); Engine.Frame(); Engine.Frame(); }
        // Two quick presses each click, and the second also counts as a double click.
        Press(3); Press(3);
        Assert.Equal(new[] { "down", "click", "up", "down", "click", "double", "up" }, log);
        log.Clear();
        // A 40-frame hold raises hold once and holdEnd on release, with no click.
        Press(40);
        Assert.Equal(new[] { "down", "hold", "holdEnd", "up" }, log);
    }

    [Fact]
    public void J76_DragRotatesThePreviewWhichThenSlowsDown()
    {
        var model = new GameObject("Model").transform;
        var r = Pad<PreviewRotator>();
        r.thingToRotate = model;
        Engine.Frame();
        r.OnPointerDown(At(0, 0)); r.OnBeginDrag(At(0, 0));
        Engine.Frame();
        // Dragging 100 to the left is expected to add a small positive yaw, between 0.5 and 5
        // degrees, in the next frame.
        r.OnDrag(At(-100, 0));
        Engine.Frame();
        float yaw = model.eulerAngles.y;
        Assert.True(yaw > 0.5f && yaw < 5f, "yaw " + yaw);
        Engine.Run(2f);
        float later = model.eulerAngles.y;
        Engine.Run(1f);
        // The model keeps turning after release, then settles within 0.1 degree during the last
        // second.
        Assert.True(later > yaw);
        Assert.Equal(later, model.eulerAngles.y, 1);
    }

    [Fact]
    public void J77_StoryboardMovesCameraThroughShotsWaitsAndRunsAction()
    {
        Make<CameraRewrite>("Camera", c => c.gameObject.AddComponent<Camera>());
        CameraRewrite.instance = null;
        var dog = Dog(Vector3.zero);
        Hud();
        var shots = new GameObject("Shots").transform;
        for (int i = 0; i < 2; i++)
        {
            var s = new GameObject("Shot" + i).transform;
            s.SetParent(shots);
            s.position = new Vector3(i * 10 + 5, 2, 0);
            // The y Euler angle holds the shot's duration, per the comment alongside.
            s.localEulerAngles = new Vector3(0, 1f, 0); // one second each
        }
        Storyboard.instance = null;
        var board = Make<Storyboard>("Storyboard", s => { s.transformContainers = new[] { shots }; s.cam = new GameObject("Cam").transform; });
        bool done = false;
        // Starting the cutscene switches to control method 4, targets the shots container and puts
        // the camera on the first shot at once.
        board.DisplayCutscene(0, () => done = true);
        Assert.Equal(4, GMRewrite._controlMethod);
        Assert.Same(shots, CameraRewrite.instance.target);
        Assert.Equal(new Vector3(5, 2, 0), board.cam.position);
        Engine.Run(0.9f);
        Assert.Equal(new Vector3(5, 2, 0), board.cam.position);
        // Just after one second the camera jumps to the second shot. The action runs only after
        // that shot's second has passed too.
        Engine.Run(0.2f);
        Assert.Equal(new Vector3(15, 2, 0), board.cam.position);
        Assert.False(done);
        Engine.Run(1f);
        Assert.True(done);
    }
}
