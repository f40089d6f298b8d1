/*
 * Checks the main menu, character select, audio levels and fades, pause and quit, and the debug
 * helpers, on top of the GameWorld pieces. Menu fills every field the menu controller reads and
 * sets build indices 5, 4 and 3 for free roam, tutorial and character select. MenuScene adds the
 * audio manager and the yes/no dialog. The tests call the UI handlers directly, advance time with
 * Engine, and read Engine.SceneLoads to see which scene was asked for.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameWorld
{
    static Text Label(string n) => new GameObject(n).AddComponent<Text>();

    static MainMenuController Menu() => Make<MainMenuController>("Menu", m =>
    {
        m.FreeroamScene = 5; m.TutorialScene = 4; m.CharacterSelectScreen = 3;
        m.VolumeText = Label("Volume"); m.QualityText = Label("Quality"); m.RotationText = Label("Rotation");
        m.ContinueButton = new GameObject("Continue").AddComponent<Button>();
        // The load screen and the credits start inactive, so the tests can tell whether the menu
        // turned them on.
        m.loadScreen = new GameObject("Loading"); m.loadScreen.SetActive(false);
        m.loadIcon = new GameObject("LoadIcon").AddComponent<Image>(); m.loadText = Label("LoadText");
        m.CreditRoll = new GameObject("Credits"); m.CreditRoll.SetActive(false);
        m.CreditContent = new GameObject("CreditScroll").AddComponent<ScrollRect>();
        m.Header = Label("Header"); m.Content = Label("Content");
    });

    static MainMenuController MenuScene()
    {
        Audio();
        // The audio manager and the dialog are created before the menu, as in the menu scene.
        Make<YesNoDialog>("Dialog");
        return Menu();
    }

    [Theory]
    [InlineData(true, 5)]
    [InlineData(false, 4)]
    public void J6_ContinueShownWithSave_LoadsFreeRoamOrTutorial(bool finishedTutorial, int scene)
    {
        GMRewrite.FinishedTutorial = finishedTutorial;
        GMRewrite.SaveGame();
        // The live flag is flipped after saving, so the scene Continue picks must come from the
        // save: 5 when the tutorial is finished, 4 when it is not.
        GMRewrite.FinishedTutorial = !finishedTutorial;
        MainMenuController menu = MenuScene();
        Assert.True(menu.ContinueButton.gameObject.activeSelf);

        menu.ContinueGame();
        // Waits up to one second for the load request, which may not be made in the same frame.
        Assert.True(Engine.RunUntil(() => Engine.SceneLoads.Count > 0, 1f));
        Assert.Equal(scene, Engine.SceneLoads[0].buildIndex);
    }

    [Fact]
    public void J6_NoSave_NoContinue_NewGameGoesStraightToCharacterSelect()
    {
        MainMenuController menu = MenuScene();
        Assert.False(menu.ContinueButton.gameObject.activeSelf);
        // With no save shown, New Game loads scene 3 without asking first.
        menu.ShowNGDialog();
        Assert.True(Engine.RunUntil(() => Engine.SceneLoads.Count > 0, 1f));
        Assert.Equal(3, Engine.SceneLoads[0].buildIndex);
    }

    [Theory]
    [InlineData("NO", false)]
    [InlineData("YES", true)]
    public void J6_NewGameOverASaveAsksFirst(string answer, bool loads)
    {
        GMRewrite.SaveGame();
        MainMenuController menu = MenuScene();
        menu.ShowNGDialog();
        Engine.Run(0.1f);
        // While the dialog is open, no scene load has been requested yet.
        Assert.True(YesNoDialog.instance.container.gameObject.activeSelf);
        Assert.Empty(Engine.SceneLoads);

        // Presses the button whose object name matches the answer. YES loads scene 3; NO loads
        // nothing.
        Object.FindObjectsOfType<YNDButton>().Single(b => b.name == answer).OnPointerDown(new PointerEventData(null));
        Engine.Run(0.2f);
        // Afterwards the dialog is either gone or hidden.
        Assert.True(YesNoDialog.instance == null || !YesNoDialog.instance.container.gameObject.activeSelf);
        Assert.Equal(loads ? new[] { 3 } : new int[0], Engine.SceneLoads.Select(s => s.buildIndex));
    }

    [Fact]
    public void J6_SettingsChangeAndAreKeptInConfigAcrossARestart()
    {
        MainMenuController menu = MenuScene();
        // Each Change call steps its setting once. Volume goes from HIGH to OFF, which sets both
        // mixer channels to -80. Quality goes from 1 to 2, shown as "HIGH". Rotation becomes
        // LandscapeRight.
        Assert.Equal("HIGH", menu.VolumeText.text);
        menu.ChangeVolume();
        menu.ChangeQuality();
        menu.ChangeRotation();
        Engine.Frame();
        Assert.Equal("OFF", menu.VolumeText.text);
        Assert.Equal(-80f, Mixer("MusicVolume"));
        Assert.Equal(-80f, Mixer("SFXVolume"));
        Assert.Equal("HIGH", menu.QualityText.text);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);

        // Restart: a new process over the same data folder.
        Engine.Reset(dataPath);
        // Engine.Reset does not run the GameWorld constructor, so its cached config and quality
        // reset are repeated here.
        typeof(AudMgr).GetField("_cfg", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        MainMenuController.quality = 1;
        menu = MenuScene();
        // The menu reads the kept settings from the config after the restart.
        Assert.Equal("OFF", menu.VolumeText.text);
        Assert.Equal("HIGH", menu.QualityText.text);
        Assert.Equal("RIGHT", menu.RotationText.text);
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
        // One more step wraps each setting around: OFF to LOW, HIGH to LOW and RIGHT to LEFT.
        menu.ChangeVolume();
        menu.ChangeQuality();
        menu.ChangeRotation();
        Assert.Equal("LOW", menu.VolumeText.text);
        Assert.Equal("LOW", menu.QualityText.text);
        Assert.Equal("LEFT", menu.RotationText.text);
    }

    static float Mixer(string name) { AudMgr.instance.mixer.GetFloat(name, out float v); return v; }

    [Fact]
    public void J7_RotateShowsNextDog_StartGameSavesItAndLoads()
    {
        Audio();
        // Only three dogs, with ids 0, 3 and 5, so rotating moves to id 3, not to the next number.
        Entity[] dogs = { Dog(0), Dog(3), Dog(5) };
        // A speed stat of 3 is expected to show as a 0.75 fill on the second stat button.
        dogs[1].Speed.stat = 3;
        var carousel = new GameObject("Carousel");
        var select = Make<CharacterSelectController>("Select", c =>
        {
            c.CharacterRotator = Make<PreviewRotator>("Rotator", r => { r.thingToRotate = carousel.transform; r.snapOffset = -60f; });
            c.Characters = dogs;
            c.CharacterName = Label("Name"); c.slideText = Label("Info");
            c.StatContainer = new GameObject("Stats", typeof(RectTransform)).GetComponent<RectTransform>();
            c.StatButtonPrefab = Make<UI_NewShopStatsButton>("StatPrefab", b =>
            {
                b.gameObject.AddComponent<RectTransform>(); b.gameObject.AddComponent<Image>();
                b.Name = Label("StatName"); b.Price = Label("Price");
                b.StatContainer = new GameObject("Fill").AddComponent<Image>();
                b.Name.transform.SetParent(b.transform); b.Price.transform.SetParent(b.transform); b.StatContainer.transform.SetParent(b.transform);
            });
            c.loadScreen = new GameObject("Loading"); c.loadScreen.SetActive(false);
            c.loadText = Label("LoadText"); c.loadIcon = new GameObject("LoadIcon").AddComponent<Image>();
            c.levelToLoad = 4;
        });
        Engine.Frame();
        Assert.Equal("DOG0", select.CharacterName.text);

        select.RotateButtons(true);
        Engine.Frame();
        Assert.Equal("DOG3", select.CharacterName.text);
        UI_NewShopStatsButton speed = select.StatContainer.GetComponentsInChildren<UI_NewShopStatsButton>()[1];
        Assert.Equal(0.75f, speed.StatContainer.fillAmount);

        // Starting the game loads levelToLoad (4). It saves dog 3 as the current and only
        // purchased dog, with the default unlocked flags and a zero score.
        select.StartGame();
        Assert.True(Engine.RunUntil(() => Engine.SceneLoads.Count > 0, 1f));
        Assert.Equal(4, Engine.SceneLoads[0].buildIndex);
        SaveData save = GMRewrite.LoadGame();
        Assert.Equal(3, save.CurrentCharacter);
        Assert.Equal(new[] { false, false, false, true, false, false, false, false }, save.PurchasedDogs);
        Assert.Equal(new[] { true, true, true, false, false, false, true, false }, save.UnlockedDogs);
        Assert.Equal(0, save.Score);
    }

    [Fact]
    public void J12_SoundsPlay_MixerFadesToTheLevelOverTheDuration()
    {
        AudMgr aud = Audio();
        AudMgr.PlayBGM(aud.FreeroamMusic);
        AudMgr.PlaySFX(aud.jump);
        AudMgr.PlayUI(aud.buttonOn);
        Assert.True(aud.BGMSource.isPlaying && aud.SFXSource.isPlaying && aud.UISource.isPlaying);
        Assert.Same(aud.jump, aud.SFXSource.clip);

        aud.mixer.SetFloat("MusicVolume", 0f);
        // The music channel fades from 0 to -80 over 2 seconds. It is near -40 at the halfway
        // point and exactly -80 once 2.1 seconds have passed.
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, -80f, 2f);
        Engine.Run(1f);
        Assert.InRange(Mixer("MusicVolume"), -42f, -38f);
        Engine.Run(1.1f);
        Assert.Equal(-80f, Mixer("MusicVolume"));

        aud.mixer.SetFloat("SFXVolume", 0f);
        // No duration is given. The channel is near -40 after 0.5 seconds and at -80 after 1.1,
        // which shows a default fade of about one second.
        AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, -80f);
        Engine.Run(0.5f);
        Assert.InRange(Mixer("SFXVolume"), -42f, -38f);
        Engine.Run(0.6f);
        Assert.Equal(-80f, Mixer("SFXVolume"));
    }

    [Theory]
    [InlineData(0, -80f)]
    [InlineData(1, -40f)]
    [InlineData(2, 0f)]
    public void J12_VolumeLevelsMapToMixerValues(int level, float mixer)
    {
        Audio();
        AudMgr.SetConfigMusicLevel(level);
        AudMgr.SetConfigSFXLevel(level);
        Assert.Equal(mixer, AudMgr.GetMusicLevelVolume);
        Assert.Equal(mixer, AudMgr.GetSFXLevelVolume);
    }

    [Fact]
    public void J13_PauseAndResume_SoundSettings_QuitSavesAndLoadsScene2()
    {
        Roam();
        GMRewrite.ChangeCharacter(0);
        InputController hud = InputController.instance;
        // The application pause message alone pauses the game: time stops, the pause panel shows,
        // music is muted and sound effects drop to -80.
        Engine.Call(hud, "OnApplicationPause", true);
        Engine.Frame();
        Assert.True(GMRewrite.paused);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(hud.GameplayContainer.activeSelf);
        Assert.True(hud.GamepauseContainer.activeSelf);
        Assert.True(AudMgr.instance.BGMSource.mute);
        Assert.Equal(-80f, Mixer("SFXVolume"));

        // Toggling resumes: time scale is back to 1 and sound effects return to 0.
        hud.TogglePause();
        Engine.Frame();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(hud.GameplayContainer.activeSelf);
        Assert.False(hud.GamepauseContainer.activeSelf);
        Assert.Equal(0f, Mixer("SFXVolume"));

        // One step of each volume button goes from the starting level to level 0. This shows
        // sprite 0 and -80 on music, and the sound button also sets the UI channel to -80.
        hud.ChangeMusicVolume();
        hud.ChangeSFXVolume();
        Engine.Frame();
        Assert.Same(hud.MusicSprites[0], hud.MusicImage.sprite);
        Assert.Same(hud.SoundSprites[0], hud.SoundImage.sprite);
        Assert.Equal(-80f, Mixer("MusicVolume"));
        Assert.Equal(-80f, Mixer("UIVolume"));

        hud.Pause();
        // The spawn point is set while paused, so the value in the save must come from Quit.
        GMRewrite.spawnPoint = 6;
        hud.Quit();
        Engine.Frame();
        Assert.False(GMRewrite.paused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(6, GMRewrite.LoadGame().SpawnPoint);
        // Single fails if Quit asked for anything other than exactly one scene load.
        Assert.Equal(2, Engine.SceneLoads.Single().buildIndex);
    }

    [Fact]
    public void J13_NoPauseWhileControlIsLocked()
    {
        Roam();
        GMRewrite.ChangeCharacter(0);
        // With control locked, Pause must leave the game running.
        GMRewrite.canChangeControl = false;
        InputController.instance.Pause();
        Assert.False(GMRewrite.paused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void J14_RegisteredActionsRunEveryFrame_DebugKeysDoWhatTheyName()
    {
        PlayerController[] dogs = Roam();
        GMRewrite.ChangeCharacter(0);
        Make<DEBUG_GlobalUpdate>("GlobalUpdate");
        int runs = 0;
        DEBUG_GlobalUpdate.gAddEvent(() => runs++);
        // Ten frames of 1/60 second run the registered action ten times, once per frame.
        Engine.Run(10 / 60f);
        Assert.Equal(10, runs);

        var keys = Make<DEBUG_SwitchCharacters>("DebugKeys");
        float health = dogs[0].Health.currentValue;
        // Holding F for one frame lowers the current dog's health by exactly 1.
        Input.SetKey(KeyCode.F, true);
        Engine.Frame();
        Assert.Equal(health - 1, dogs[0].Health.currentValue);

        // Alt with 3 picks dogs[2], so the number keys count from 1. Alt+E sets method 2 and Alt+T
        // sets method 0.
        Event.current = new Event { alt = true, keyCode = KeyCode.Alpha3 };
        Engine.Call(keys, "OnGUI");
        Assert.Same(dogs[2], GMRewrite.currentCharacter);
        Event.current = new Event { alt = true, keyCode = KeyCode.E };
        Engine.Call(keys, "OnGUI");
        Assert.Equal(2, GMRewrite._controlMethod);
        Event.current = new Event { alt = true, keyCode = KeyCode.T };
        Engine.Call(keys, "OnGUI");
        Assert.Equal(0, GMRewrite._controlMethod);
    }

    [Fact]
    public void J14_InstantTransmissionKeepsTheTrackMovement()
    {
        PlayerController[] dogs = Roam();
        GMRewrite.ChangeCharacter(0);
        var spline = Make<BezierSpline>("Track");
        Make<DEBUG_InstantTransmission>("Transmission", t => { t.e = dogs[0]; t.b = spline; });
        Engine.Frame();
        // Swapping in joystick movement lasts only one frame: the next frame puts track movement
        // back while the spline is set.
        dogs[0].SetMovement(MovementBase.CreateJoystick());
        Engine.Frame();
        Assert.IsType<M8TrackMovement>(dogs[0].movement);
    }
}
