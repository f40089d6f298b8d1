/*
 * Builds small scenes and checks the game's saved and live state against them. GameWorld's
 * constructor resets the static game state before each test. Its helpers build the audio manager,
 * HUD, camera and dogs with only the fields these jobs read. Each test puts those pieces together,
 * advances time with Engine, and asserts on save data, objects kept across scene loads, control
 * methods, HUD text and refill timers. The save tests follow one order: set live values, call
 * SaveGame, scramble or rebuild, then call LoadGame and ApplyLoadedProperties before asserting.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

/// <summary>Scene pieces for the game-state jobs, built as the scenes hold them.</summary>
public abstract class GameWorld : World
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this runs before every test. Static fields keep
    /// their values between tests, so each one is set back here. If a line were dropped, a pause, a
    /// chosen dog or a locked control flag could carry over into the next test.
    /// </summary>
    protected GameWorld()
    {
        // A fresh process: no config read yet, no characters found, nothing paused.
        typeof(AudMgr).GetField("_cfg", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // The quality level starts at 1, so the settings test expects one ChangeQuality step to
        // reach level 2.
        MainMenuController.quality = 1;
        GMRewrite.availableCharacters = null;
        GMRewrite.currentCharacter = null;
        GMRewrite.SetCurrentCharacterID(0);
        // The current and the stored previous control method both start at 0. The toggle and look
        // tests can then compare against a known starting point.
        GMRewrite._controlMethod = GMRewrite._previousMethod = 0;
        GMRewrite.canChangeControl = true;
        GMRewrite.paused = false;
        GMRewrite.currentMission = null;
        // This flag starts true, unlike the other tutorial flags. The round-trip test sets it
        // false so that a non-starting value has to come back from the save.
        GMRewrite.tutorialStaminaLost = true;
    }

    /// <summary>
    /// Type.GetField does not return private fields declared on a base class, so the loop climbs
    /// the base types until one declares the name. If the name is misspelled, the loop runs past
    /// the top of the chain, t becomes null, and the next call throws.
    /// </summary>
    protected static void SetField(object o, string name, object v)
    {
        Type t = o.GetType();
        while (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null) t = t.BaseType;
        t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, v);
    }

    /// <summary>
    /// Adds a mixer, three audio sources on the manager's own object and three clips. That is
    /// enough for the PlayBGM, PlaySFX, PlayUI and fade calls the tests make.
    /// </summary>
    protected static AudMgr Audio() => Make<AudMgr>("AudMgr", a =>
    {
        a.mixer = new AudioMixer();
        a.BGMSource = a.gameObject.AddComponent<AudioSource>();
        a.SFXSource = a.gameObject.AddComponent<AudioSource>();
        a.UISource = a.gameObject.AddComponent<AudioSource>();
        a.FreeroamMusic = new AudioClip(); a.jump = new AudioClip(); a.buttonOn = new AudioClip();
    });

    protected static PlayerController Dog(int id) => Make<PlayerController>("Dog" + id, p =>
    {
        // The character id is written by reflection through SetField, not by a property.
        SetField(p, "characterID", id);
        // The HUD tests expect this name upper-cased, for example "DOG6" for id 6.
        p.EntityName = "Dog" + id;
        p.gameObject.AddComponent<Animator>();
        p.sniff = new GameObject("Sniff" + id);
    });

    protected static InputController Hud() => Make<InputController>("HUD", h =>
    {
        // Every public GameObject field gets a new object of its own. Every Component field gets a
        // new object holding that component type. Joystick is skipped here because it needs the
        // parented RectTransform built below.
        foreach (FieldInfo f in typeof(InputController).GetFields())
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(h, new GameObject(f.Name));
            else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(Joystick))
                f.SetValue(h, new GameObject(f.Name).AddComponent(f.FieldType));
        }
        // The pad is placed under a second RectTransform, so the joystick has a parent rect to sit
        // in.
        var pad = new GameObject("Pad", typeof(RectTransform));
        pad.transform.SetParent(new GameObject("PadBase", typeof(RectTransform)).transform, false);
        h.Joystick = pad.AddComponent<Joystick>();
        h.SoundSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        h.MusicSprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        // There are eight mugshots, one per dog, so the HUD test can look up index 6.
        h.DogMugshots = Enumerable.Range(0, 8).Select(_ => new Sprite()).ToArray();
    });

    /// <summary>The free-roam pieces that game state acts on: audio, camera, HUD, the eight dogs.</summary>
    protected static PlayerController[] Roam()
    {
        Audio();
        Make<CameraRewrite>("Camera", c => c.gameObject.AddComponent<Camera>());
        Make<AccessoryInstanceContainer>("Accessories");
        Hud();
        // Creates one dog for each id from 0 to NUMBER_OF_CHARACTERS - 1. Dog takes a single int,
        // so it can be passed to Select directly.
        PlayerController[] dogs = Enumerable.Range(0, GMRewrite.NUMBER_OF_CHARACTERS).Select(Dog).ToArray();
        // Publishes the dogs as the available characters, so that ChangeCharacter and loading can
        // find them by index.
        GMRewrite.availableCharacters = dogs;
        return dogs;
    }
}

/// <summary>
/// Each test is named after the job it covers, and each starts from the state reset in GameWorld's
/// constructor.
/// </summary>
public class GameStateTests : GameWorld
{
    [Fact]
    public void J3_MenuMusicSurvivesMenuLoads_SecondCopyGoes_GameplayEndsIt()
    {
        Audio();
        var music = Make<SplashMusicLive>("Music");
        // The first frame lets the first music object register itself as the instance before the
        // copy appears.
        Engine.Frame();
        var copy = Make<SplashMusicLive>("Music (reloaded menu)");
        UnityEngine.SceneManagement.SceneManager.LoadScene(2);
        Engine.Frame();
        // Unity overloads == so that a destroyed object compares equal to null. Assert.NotNull
        // only checks the reference, so the test compares with == and != instead.
        Assert.True(music != null);
        Assert.True(copy == null);
        Assert.Same(music, SplashMusicLive.instance);

        // Loading the free-roam scene is expected to destroy the kept music object within 0.05
        // seconds.
        UnityEngine.SceneManagement.SceneManager.LoadScene((int)LevelState.FREEROAM);
        Engine.Run(0.05f);
        Assert.True(music == null);
    }

    [Fact]
    public void J5_SaveThenFreshLoadGivesEveryFieldBack()
    {
        PlayerController[] dogs = Roam();
        var refill = Make<RefillTracker>("Refill");
        Make<AccessoryShop>("Shop", a => a.ScoreDisplay = a.gameObject.AddComponent<Text>());
        GMRewrite.ChangeCharacter(3);
        GMRewrite.ChangeControlMethod(1);
        GMRewrite.SetScore(1234);
        // Each flag array has eight entries, one per dog, with a mix of true and false so that
        // positions are checked too.
        GMRewrite.unlockedCharacters = new[] { true, true, true, true, false, false, true, false };
        GMRewrite.purchasedCharacters = new[] { true, false, false, true, false, false, false, false };
        GMRewrite.accessories = new[] { new[] { new Accessory(200, "cap", 100, true) } };
        dogs[2].Speed.stat = 3;
        dogs[2].equippedAccessory = 200;
        dogs[5].equippedShirt = 301;
        AccessoryShop.bones[0].currentTime = 42f;
        EE_InsideBuildingTrigger.Triggered = true;
        starter_pointTrigger.Triggered = false;
        DayNightManager.currentTimeOfDayID = 1;
        GMRewrite.spawnPoint = 4;
        // Sets 100 seconds on the health timer and 200 on the stamina timer. After the load, the
        // test only asks for 99–100 and 199–200, which allows for the time that passes in between.
        refill.SetEffectiveTimes(100f, 200f);
        GMRewrite.FinishedTutorial = true;
        GMRewrite.tutorialHealthLost = true;
        GMRewrite.tutorialStaminaLost = false;
        GMRewrite.freeBonesCount = 2;
        // Everything set above must be written by this one call; nothing later writes the save
        // again before the load.
        GMRewrite.SaveGame();

        // Next start: a new world over the same data folder, live state scrambled.
        Engine.Reset(dataPath);
        // Each value is changed to something other than what was saved. A passing assert can then
        // only come from the loaded file, not from state left over.
        GMRewrite.availableCharacters = null; GMRewrite.currentCharacter = null;
        GMRewrite.SetCurrentCharacterID(0); GMRewrite._controlMethod = 0;
        GMRewrite.unlockedCharacters = new bool[8]; GMRewrite.purchasedCharacters = new bool[8];
        GMRewrite.accessories = null;
        AccessoryShop.bones[0].currentTime = 0f;
        EE_InsideBuildingTrigger.Triggered = false; starter_pointTrigger.Triggered = true;
        DayNightManager.currentTimeOfDayID = 0; GMRewrite.spawnPoint = -1;
        GMRewrite.FinishedTutorial = GMRewrite.tutorialHealthLost = false; GMRewrite.tutorialStaminaLost = true;
        GMRewrite.freeBonesCount = 0;
        // Rebuilds the scene with new dogs, so the saved per-dog values have to be applied to new
        // objects.
        dogs = Roam();
        refill = Make<RefillTracker>("Refill");
        Make<AccessoryShop>("Shop", a => a.ScoreDisplay = a.gameObject.AddComponent<Text>());

        GMRewrite.LoadGame();
        GMRewrite.ApplyLoadedProperties();
        // Tilt movement is checked right after ApplyLoadedProperties, before any frame runs. This
        // shows that applying the save sets the movement straight away.
        Assert.IsType<TiltMovement>(dogs[3].movement);
        // The shown score counts up over about a second, as the HUD test shows, so the run lasts
        // 1.1 seconds before the text is read.
        Engine.Run(1.1f);

        Assert.Equal(1234, GMRewrite.GetScore());
        // The score text is formatted with a thousands separator: 1234 becomes "1,234".
        Assert.Equal("1,234", InputController.instance.Score.text);
        Assert.Same(dogs[3], GMRewrite.currentCharacter);
        Assert.Equal(1, GMRewrite._controlMethod);
        Assert.True(InputController.instance.tiltOn);
        Assert.Equal(new[] { true, true, true, true, false, false, true, false }, GMRewrite.unlockedCharacters);
        Assert.Equal(new[] { true, false, false, true, false, false, false, false }, GMRewrite.purchasedCharacters);
        Assert.Equal("cap", GMRewrite.GetAccessoryData(0, 0).name);
        Assert.Equal(3, dogs[2].Speed.stat);
        Assert.Equal(200, dogs[2].equippedAccessory);
        Assert.Equal(301, dogs[5].equippedShirt);
        Assert.Equal(42f, AccessoryShop.bones[0].currentTime);
        Assert.True(EE_InsideBuildingTrigger.Triggered);
        Assert.False(starter_pointTrigger.Triggered);
        Assert.Equal(1, DayNightManager.currentTimeOfDayID);
        Assert.Equal(4, GMRewrite.spawnPoint);
        Assert.InRange(refill.GetHealthTime(), 99f, 100f);
        Assert.InRange(refill.GetStaminaTime(), 199f, 200f);
        Assert.True(GMRewrite.FinishedTutorial);
        Assert.True(GMRewrite.tutorialHealthLost);
        Assert.False(GMRewrite.tutorialStaminaLost);
        Assert.Equal(2, GMRewrite.freeBonesCount);
        // The save's timestamp must lie within the last minute, which shows SaveGame records the
        // current time.
        Assert.InRange((DateTime.Now - GMRewrite.GetCurrentSave().CurrentTime).TotalSeconds, 0, 60);
    }

    [Fact]
    public void J5_SaveKeepsTiltOnlyInTiltOrInLookEnteredFromTilt()
    {
        Roam();
        GMRewrite.ChangeCharacter(0);
        InputController hud = InputController.instance;
        // Toggling from pad gives tilt (1). Look entered from tilt then sets method 2, yet the
        // save made next still holds 1.
        hud.ToggleControlMethod();
        hud.FPLook();
        GMRewrite.SaveGame();
        Assert.Equal(1, GMRewrite.LoadGame().ControlMethod);
        // Leaving look and toggling back to pad gives 0, so this save holds 0.
        hud.FPLook();
        hud.ToggleControlMethod();
        GMRewrite.SaveGame();
        Assert.Equal(0, GMRewrite.LoadGame().ControlMethod);
    }

    [Fact]
    public void J5_CompletedMissionsComeBackThroughTheTracker()
    {
        Roam();
        MissionContext Mission(string n) => new GameObject(n).AddComponent<MissionContext>();
        var tracker = Make<MissionTracker>("Missions", t => t.MainMissions = new[] { Mission("M1"), Mission("M2") });
        // Only the second mission gets data: completed, count 2, failures 5. The first mission is
        // left as built.
        tracker.MainMissions[1].SetMissionData(new MissionSave(true, 2, 5));
        GMRewrite.SaveGame();

        // Overwriting the live mission data means the values asserted below must come from the
        // loaded save.
        tracker.MainMissions[1].SetMissionData(new MissionSave(false, 0, 0));
        GMRewrite.ApplyLoadedProperties(GMRewrite.LoadGame());
        Assert.False(tracker.MainMissions[0].MissionCompleted);
        Assert.True(tracker.MainMissions[1].MissionCompleted);
        Assert.Equal(2, tracker.MainMissions[1].CompletionCount);
        Assert.Equal(5, tracker.MainMissions[1].FailureCount);
    }

    [Fact]
    public void J5_NoFileLoadsNull_NewSaveDataWritesDefaults()
    {
        // With no save file, LoadGame returns null rather than a default object.
        Assert.Null(GMRewrite.LoadGame());

        GMRewrite.SetCurrentCharacterID(4);
        GMRewrite.spawnPoint = 3;
        GMRewrite.FinishedTutorial = true;
        starter_pointTrigger.Triggered = true;
        // The music level is set to 0 before NewSaveData. The last assert then shows that a new
        // save also puts the config music level back to 2.
        AudMgr.SetConfigMusicLevel(0);
        GMRewrite.NewSaveData();

        SaveData d = GMRewrite.LoadGame();
        Assert.Equal(0, d.CurrentCharacter);
        Assert.Equal(0, d.ControlMethod);
        Assert.Equal(0, d.Score);
        Assert.Equal(-1, d.SpawnPoint);
        Assert.Equal(0, d.TimeOfDay);
        Assert.False(d.FinishedTutorial);
        Assert.False(d.StarterBonusPoints);
        // A new save stores no purchased-dogs array at all, while the unlocked flags are the
        // defaults.
        Assert.Null(d.PurchasedDogs);
        Assert.Equal(GMRewrite.defaultUnlockedCharacters, d.UnlockedDogs);
        Assert.Equal(2, AudMgr.GetConfigMusicLevel());
    }

    [Fact]
    public void J5_NewSaveAfterPlayStartsFromTheDefaults()
    {
        PlayerController[] dogs = Roam();
        GMRewrite.NewSaveData();
        // Dog 3 is unlocked and dog 1's accessory changed, then saved. The second NewSaveData must
        // undo both: dog 3 locked again and dog 1 back to 200.
        GMRewrite.unlockedCharacters[3] = true;
        dogs[1].equippedAccessory = 250;
        GMRewrite.SaveGame();
        GMRewrite.ChangeCharacter(0);                    // only the chosen dog active, as on the select screen
        GMRewrite.NewSaveData();
        SaveData d = GMRewrite.LoadGame();
        Assert.Equal(new[] { true, true, true, false, false, false, true, false }, d.UnlockedDogs);
        Assert.Equal(200, d.EquippedAccessory[1]);
    }

    [Fact]
    public void J27_KeptAccessoryContainerKeepsItsItemsOverASceneLoad()
    {
        var cap = Make<AccessoryMB>("Cap", m => m.accessory = new Accessory(200, "cap", 100));
        // The container is marked to persist and given a prefab for accessory 200. After loading
        // scene 5, both the container and that accessory are expected to remain.
        var aic = Make<AccessoryInstanceContainer>("Accessories", a => { a.PAPrefabs = new[] { cap }; a.persist = true; });
        UnityEngine.SceneManagement.SceneManager.LoadScene(5);
        Engine.Frame();
        Assert.True(aic != null);
        Assert.True(GMRewrite.GetAccessoryByID(0, 200) != null);
    }

    [Fact]
    public void J8_FreeRoamLoadRestoresTheSaveAtItsSpawnPoint()
    {
        // The save is written before any scene pieces exist: dog 2, spawn point 7 and time of day
        // 1.
        GMRewrite.SetCurrentCharacterID(2);
        GMRewrite.spawnPoint = 7;
        DayNightManager.currentTimeOfDayID = 1;
        GMRewrite.SaveGame();

        PlayerController[] dogs = Roam();
        var spot = new GameObject("Spawn7"); spot.transform.position = new Vector3(10, 0, 20);
        Make<SpawnTracker>("Spawns", s =>
        {
            s.DefaultSpawnPoint = new GameObject("Default").transform;
            // Spawn point 7 is placed at (10, 0, 20). The test later compares only x and z, so the
            // dog's height is ignored.
            s.SpawnPoints = new System.Collections.Generic.List<SpawnTracker.KVP> { new SpawnTracker.KVP { id = 7, transform = spot.transform } };
        });
        GameObject day = new GameObject("DayLight"), night = new GameObject("NightLight");
        Make<DayNightManager>("DayNight", d =>
        {
            d.StreetLightMaterial = new Material(Shader.Find("Lamp"));
            // Time of day 1 is night with lamps on, so loading the save should turn on the night
            // light and turn off the day light.
            d.TimeOfDayList = new System.Collections.Generic.List<DayNightManager.TimeOfDay> {
                new DayNightManager.TimeOfDay { id = 0, name = "Day", light = day },
                new DayNightManager.TimeOfDay { id = 1, name = "Night", light = night, lampsOn = true } };
        });
        var refill = Make<RefillTracker>("Refill", r => r.SetEffectiveTimes(50f, 50f));
        Make<DEBUG_GlobalUpdate>("GlobalUpdate");
        Make<MissionTracker>("Missions");
        var ftll = Make<FTLL>("FTLL", f => { f.AvailableCharacters = dogs; f.ApplyDropshadows = false; });
        // These two checks run before the level-loaded call. They show that creating FTLL alone
        // already sets the camera's far clip and starts the free-roam music.
        Assert.Equal(650f, CameraRewrite.instance.GetCamera.farClipPlane);
        Assert.Same(AudMgr.instance.FreeroamMusic, AudMgr.instance.BGMSource.clip);

        // The engine call stands in for Unity's scene-loaded message, using the free-roam build
        // index.
        Engine.Call(ftll, "OnLevelWasLoaded", (int)LevelState.FREEROAM);
        Engine.Run(0.5f);
        Assert.Same(dogs[2], GMRewrite.currentCharacter);
        Assert.Equal(new[] { 2 }, dogs.Where(d => d.gameObject.activeSelf).Select(d => d.GetEntityID()));
        Assert.Equal(new Vector2(10, 20), new Vector2(dogs[2].transform.position.x, dogs[2].transform.position.z));
        Assert.True(night.activeSelf);
        Assert.False(day.activeSelf);
        Assert.IsType<JoystickMovement>(dogs[2].movement);
        // The 50-second health timer set on the tracker is expected to end up just under 360 after
        // the half-second run. This shows the loaded or recomputed timer replaces it.
        Assert.InRange(refill.GetHealthTime(), 359f, 359.6f);
    }

    [Theory]
    [InlineData("OnApplicationQuit", null)]
    [InlineData("OnApplicationFocus", false)]
    [InlineData("OnApplicationPause", true)]
    public void J8_FreeRoamSavesOnQuitFocusLossAndPause(string message, object arg)
    {
        Audio();
        Make<CameraRewrite>("Camera", c => c.gameObject.AddComponent<Camera>());
        // No characters are given, so the only work left in these messages is saving.
        var ftll = Make<FTLL>("FTLL", f => { f.AvailableCharacters = new Entity[0]; f.ApplyDropshadows = false; });
        // The spawn point is set after FTLL exists, so a saved 9 can only come from the message
        // being sent.
        GMRewrite.spawnPoint = 9;
        // Each row sends one application message; the third argument is true only for the rows
        // that carry a value.
        Assert.True(Engine.Call(ftll, message, arg, arg != null));
        Assert.Equal(9, GMRewrite.LoadGame().SpawnPoint);
    }

    /// <summary>
    /// Each control method maps to a movement type, a camera mode and an orthographic flag. LOOK
    /// and LOCKED both use idle movement, and TOP is the only orthographic row.
    /// </summary>
    public static TheoryData<CMRewrite, Type, Type, bool> Modes => new TheoryData<CMRewrite, Type, Type, bool>
    {
        { CMRewrite.PAD, typeof(JoystickMovement), typeof(FollowCameraMode), false },
        { CMRewrite.TILT, typeof(TiltMovement), typeof(OrbitCameraMode), false },
        { CMRewrite.LOOK, typeof(AI_IdleMovement), typeof(FirstPersonCameraMode), false },
        { CMRewrite.FPS, typeof(FirstPersonMovement), typeof(FirstPersonCameraMode), false },
        { CMRewrite.LOCKED, typeof(AI_IdleMovement), typeof(LockedCameraMode), false },
        { CMRewrite.TOP, typeof(TopStickMovement), typeof(TopdownCameraMode), true },
    };

    [Theory]
    [MemberData(nameof(Modes))]
    public void J9_EachControlMethodGivesItsMovementAndCamera(CMRewrite mode, Type movement, Type camera, bool ortho)
    {
        PlayerController[] dogs = Roam();
        // A dog is chosen first, so there is a current character whose movement the control method
        // can change.
        GMRewrite.ChangeCharacter(1);
        GMRewrite.ChangeControlMethod((int)mode);
        Assert.IsType(movement, dogs[1].movement);
        Assert.IsType(camera, CameraRewrite.instance.GetCameraMode);
        Assert.Equal(ortho, CameraRewrite.instance.GetCamera.orthographic);
    }

    [Fact]
    public void J9_ChangeCharacterLeavesOnlyThatDog_ToggleAndLookComeBack()
    {
        PlayerController[] dogs = Roam();
        GMRewrite.ChangeCharacter(4);
        // After ChangeCharacter(4), only dog 4's object stays active, and the camera follows it.
        Assert.Equal(new[] { 4 }, dogs.Where(d => d.gameObject.activeSelf).Select(d => d.GetEntityID()));
        Assert.Same(dogs[4].transform, CameraRewrite.instance.target);

        InputController hud = InputController.instance;
        hud.ToggleControlMethod();
        Assert.IsType<TiltMovement>(dogs[4].movement);
        Assert.Equal("TILT", hud.PadTiltText.text);
        // Look entered from tilt sets method 2. Pressing look again goes back to 1, with the orbit
        // camera, not to pad.
        hud.FPLook();
        Assert.Equal(2, GMRewrite._controlMethod);
        hud.FPLook();
        Assert.Equal(1, GMRewrite._controlMethod);
        Assert.IsType<OrbitCameraMode>(CameraRewrite.instance.GetCameraMode);
        hud.ToggleControlMethod();
        Assert.IsType<JoystickMovement>(dogs[4].movement);
        Assert.Equal("JOYSTICK", hud.PadTiltText.text);
        Assert.True(hud.JoystickContainer.activeSelf);
    }

    [Fact]
    public void J10_ScoreAndHudShowWhatTheScriptsSet()
    {
        PlayerController[] dogs = Roam();
        GMRewrite.ChangeCharacter(0);
        Engine.Frame();
        InputController hud = InputController.instance;
        // The score is reset to 0 before setting 2500, so the count-up starts from a known value.
        GMRewrite.SetScore(0);
        GMRewrite.SetScore(2500);
        Assert.Equal(2500, GMRewrite.GetScore());
        Engine.Run(0.5f);
        // Half a second into the count-up, the shown value lies between 1000 and 1500. After a
        // further 0.6 seconds, it reads the final "2,500".
        Assert.InRange(int.Parse(hud.Score.text.Replace(",", "")), 1000, 1500);
        Engine.Run(0.6f);
        Assert.Equal("2,500", hud.Score.text);

        InputController.SetRaceTime(125.5f);
        // 125.5 seconds is 2 minutes and 5.50 seconds, so it shows as "2:05.50".
        Assert.Equal("2:05.50", hud.RaceTimer.text);
        InputController.SetRacePlacement(3, 5);
        Assert.Equal("3/5", hud.RacePlacement.text);
        GMRewrite.SetLives(3);
        Assert.Equal("LIVES: 3", hud.LivesText.text);
        hud.ChangeMugshotByID(6);
        Assert.Equal("DOG6", hud.MugshotName.text);
        Assert.Same(hud.DogMugshots[6], hud.MugshotImage.sprite);

        // Health at half and stamina at a quarter should give bar y-scales of 0.5 and 0.25 once
        // 0.6 seconds have passed. The lost-health bar also reaches 0.5.
        dogs[0].Health.currentValue = dogs[0].Health.maxValue / 2;
        dogs[0].Stamina.currentValue = dogs[0].Stamina.maxValue / 4;
        Engine.Run(0.6f);
        Assert.Equal(0.5f, hud.HealthBar.transform.localScale.y, 3);
        Assert.Equal(0.25f, hud.StaminaBar.transform.localScale.y, 3);
        Assert.Equal(0.5f, hud.HealthLostBar.transform.localScale.y, 3);
    }

    [Theory]
    [InlineData(1, "1st")]
    [InlineData(2, "2nd")]
    [InlineData(3, "3rd")]
    [InlineData(4, "4th")]
    [InlineData(0, "")]
    [InlineData(-1, "")]
    public void J10_RacePlacementSuffix(int place, string shown)
    {
        Hud();
        InputController.SetRacePlacement(place);
        Assert.Equal(shown, InputController.instance.RacePlacement.text);
    }

    [Fact]
    public void J11_RunOutTimerRefillsItsStat_InPlayAndForTimeAway()
    {
        PlayerController[] dogs = Roam();
        GMRewrite.ChangeCharacter(0);
        Make<DEBUG_GlobalUpdate>("GlobalUpdate");
        var refill = Make<RefillTracker>("Refill", r => { r.HealthRefillMaxTime = 1f; r.StaminaRefillMaxTime = 2f; });
        // Health has 0.5 seconds left and stamina 10. After 0.6 seconds, only the health timer has
        // run out, so health is full while stamina stays at 0.
        refill.SetEffectiveTimes(0.5f, 10f);
        DEBUG_GlobalUpdate.gAddEvent(refill.RefillUpdate);
        dogs[0].Health.currentValue = 0f;
        dogs[0].Stamina.currentValue = 0f;
        Engine.Run(0.6f);
        Assert.Equal(dogs[0].Health.maxValue, dogs[0].Health.currentValue);
        Assert.Equal(0f, dogs[0].Stamina.currentValue);

        dogs[0].Health.currentValue = 0f;
        // Five seconds counted as time away brings both stats back in full.
        refill.CalculateTimeDifference(DateTime.Now.AddSeconds(-5));
        Assert.Equal(dogs[0].Health.maxValue, dogs[0].Health.currentValue);
        Assert.Equal(dogs[0].Stamina.maxValue, dogs[0].Stamina.currentValue);
    }

    [Theory]
    [InlineData(100f, 400f, 60f, true)]
    [InlineData(100f, 50f, 50f, false)]
    [InlineData(100f, 100f, 360f, true)]
    public void J11_TimeAwayShiftsTheTimerAndCountsPasses(float timer, float away, float left, bool restored)
    {
        PlayerController[] dogs = Roam();
        GMRewrite.ChangeCharacter(0);
        // The stamina period is set very long so that only the health timer can finish here.
        var refill = Make<RefillTracker>("Refill", r => r.StaminaRefillMaxTime = 100000f);
        refill.SetEffectiveTimes(timer, 100000f);
        dogs[0].Health.currentValue = 0f;
        // The rows imply a 360-second health period. Away 400 uses up the 100 seconds left, then
        // 300 of the next 360, leaving 60 with health restored. Away 50 leaves 50, with no refill.
        // Away exactly 100 finishes the timer and starts a full 360.
        refill.CalculateTimeDifference(DateTime.Now.AddSeconds(-away));
        Assert.Equal(left, refill.GetHealthTime(), 0);
        Assert.Equal(restored, dogs[0].Health.currentValue > 0f);
    }
}
