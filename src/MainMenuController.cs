/*
 * Runs the main menu. On Awake it restores volume, quality and rotation from the AudMgr config. It
 * then tries GMRewrite.LoadGame and shows the Continue button only when a save came back. New Game
 * asks for confirmation through YesNoDialog only when a save exists. Both new and continued games
 * go through a loading coroutine. That coroutine waits for the dialog to close, then loads the
 * scene asynchronously while animating a dotted LOADING label and a fill icon. Settings buttons
 * cycle volume, quality level and screen rotation and write each choice back to the config. The
 * credit roll scrolls itself while it is open.
 */
using System.Collections.Generic;   // Organization
using System.Collections;           // IEnumerators
using System.IO;                    // Input/output
using System.Xml.Serialization;     // Solidifies configs
using UnityEngine;                  // Unity code
using UnityEngine.UI;               // Unity UI
using UnityEngine.SceneManagement;  // Level loader
using UnityEngine.Advertisements;   // Handles Unity Ads
using UnityEngine.Purchasing;       // Handles Unity IAP

public class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// Build indices of the scenes this menu loads, passed directly to the scene loaders.
    /// </summary>
    public int FreeroamScene;
    public int TutorialScene;
    public int CharacterSelectScreen;

    // Title Screen Panels
    public GameObject SettingsContainer;

    // Setting Details
    public Text VolumeText,
                QualityText,
                RotationText;

    // Dialogs
    private static string NewGameString = "ARE YOU SURE?\n" +
                                          "ALL PREVIOUSLY SAVED DATA AND PURCHASES WILL BE LOST!";

    // VOLUME
    public static int volumeLevel = 2;
    /// <summary>
    /// Volume labels indexed by the stored level 0 to 2; the length 3 is also the modulus that
    /// wraps the level.
    /// </summary>
    private static string[] volumes = new string[] { "OFF",
                                                     "LOW",
                                                     "HIGH" };

    // QUALITY
    public static int quality = 1;


    // ROTATION
    private static string[] rotations = new string[] { "LEFT",
                                                       "RIGHT" };

    // Buttons
    public Button ContinueButton;
    /// <summary>
    /// False unless LoadGame returned a save in Awake; it decides both Continue's visibility and
    /// whether New Game asks first.
    /// </summary>
    private bool hasSavedData;

    // Loading Screen
    public GameObject loadScreen;
    public Image loadIcon;
    public Text loadText;
    /// <summary>
    /// Frame counter for the loading dots, wrapping from 59 back to 0.
    /// </summary>
    private int dot;

    // Rotation
    private int rotation;
    public GameObject CreditRoll;
    public ScrollRect CreditContent;
    public Text Header,
                Content;
    [Header("Credits")]
    public string CreditsTitle = "CREDITS";
    public string PrivacyTitle = "PRIVACY POLICY";
    public string EULATitle = "EULA";
    [TextArea]
    public string CreditsContent = string.Empty,
                    PrivacyContent = string.Empty,
                    EULAContent = string.Empty;

    private void Awake()
    {
        InitVolume();
        // SetQuality wraps the configured level into the range of defined quality levels and
        // returns the value it applied, so quality holds that wrapped index.
        quality = SetQuality(AudMgr.GetConfigQualityLevel());
        rotation = AudMgr.GetConfigRotation();
        // SetRotation indexes a two-entry array, so the stored rotation has to be 0 or 1.
        SetRotation(rotation);

        SaveData savedData = null; // Keep track if player has data
        
            try
            {
                // A denied file access is logged and treated as having no save; any other
                // exception from loading is not caught here.
                savedData = GMRewrite.LoadGame();
            }
            catch(System.UnauthorizedAccessException e)
            {
                Debug.LogError(e, this);
            }
        if (savedData != null) 
        { hasSavedData = true; }

        // Deactivate Continue if not data is found
        ContinueButton.gameObject.SetActive(hasSavedData);
    }

    // Makes a new game. This is called from a dialog event
    private void StartNewGame()
    {
        // Stops the persistent splash music if it still exists, then pushes the configured levels
        // to the music, SFX and UI mixers, with UI taking the SFX level.
        if( SplashMusicLive.instance ) { SplashMusicLive.instance.source.Stop(); }
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0.0f);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, AudMgr.GetSFXLevelVolume, 0.0f);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.UI, AudMgr.GetSFXLevelVolume, 0.0f);
        // Flags the confirmation dialog for removal before loading; loadLevel waits until the
        // dialog's container is inactive before showing the load screen.
        YesNoDialog.instance.DestroyWindow = true;
        LoadLevel(CharacterSelectScreen);
    }

    // Shows a dialog if you press NEW GAME
    public void ShowNGDialog()
    {
        // Only asks for confirmation when a save exists; with nothing to lose, a new game starts
        // straight away.
        if(hasSavedData)
        {
            StartCoroutine(NewGameDialog());
        }
        else
        {
            StartNewGame();
        }
    }

    public void ToggleButton(GameObject btn)
    {
        btn.SetActive(!btn.activeSelf);
    }

    public void ShowAchievementsUI()
    {
        Social.ShowAchievementsUI();
    }

    #region Dialogue Prompts
    // A dialog that confirms if you want to make a new game
    IEnumerator NewGameDialog()
    {
        // The labels and callbacks pair up by position: YES runs StartNewGame and NO runs No.
        YesNoDialog.instance.Initialize(NewGameString, new[] { "YES", "NO" },
                                                        new _callbacks[] { new _callbacks(StartNewGame),
                                                                           new _callbacks(No) });
        yield return YesNoDialog.instance.ShowDialog();
    }
    void No()
    {
        YesNoDialog.instance.DestroyWindow = true;
    }
    #endregion


    //                         //
    //       CONTINUE         //
    //                       //
    public void ContinueGame()
    {
        if (SplashMusicLive.instance) { SplashMusicLive.instance.source.Stop(); }
        // The return value is not used here; the tutorial flag is read from GMRewrite after
        // loading and applying settings, and it picks the scene.
        GMRewrite.LoadGame();
        GMRewrite.ApplyLoadedSettings();

        bool didTutorial = GMRewrite.FinishedTutorial;
        if( didTutorial )
        {
            LoadLevel(FreeroamScene);
        }
        else
        {
            LoadLevel(TutorialScene);
        }
    }

    //                       //
    //      SETTINGS         //
    //                      //
    public void OpenSettings()
    {
        SettingsContainer.SetActive(!SettingsContainer.activeSelf);
    }


    //                //
    //      QUIT     //
    //              //
    public void Quit()
    {
        Application.Quit();
    }

    //                               //
    //        LOADING SCREEN        //
    //                             //
    void LoadLevel(int i)
    {
        StartCoroutine(loadLevel(i));
    }
    IEnumerator loadLevel(int level)
    {
        // Holds the load until any YesNoDialog is gone, so the load screen does not appear over
        // it.
        while( YesNoDialog.instance.container.gameObject.activeSelf )
        {
            yield return new WaitForEndOfFrame();
        }
        loadScreen.SetActive(true);

        AsyncOperation aop = SceneManager.LoadSceneAsync(level);
        // With activation allowed, progress reaches 1 only when the scene is ready, and then the
        // new scene replaces this menu.
        aop.allowSceneActivation = true;
        while (aop.progress < 1.0f)
        {
            dot = (dot + 1) % 60;
            // Each dot count lasts 15 frames: dot 0 to 14 gives one dot, and dot 31 gives three,
            // "LOADING...". Four dots is the most.
            int mul = 1 + dot / 15;
            
            string dots = string.Empty;
            for (int i = 0; i < mul; i++)
            {
                dots += ".";
            }

            loadText.text = "LOADING" + dots;
            loadIcon.fillAmount = aop.progress;
            yield return null;
        }
    }


    //                        //
    //        SETTINGS       //
    //                      //
    #region Settings
    // VOLUME
    public void ChangeVolume()
    {
        int vol = AudMgr.GetConfigMusicLevel();
        // Cycles OFF, LOW, HIGH and back: a stored level of 2 becomes 0. The music level drives
        // the cycle, and SFX is set to the same value, so both always move together.
        vol = (vol + 1) % volumes.Length;

        VolumeText.text = volumes[vol];

        AudMgr.SetConfigMusicLevel(vol);
        AudMgr.SetConfigSFXLevel(vol);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0.0f);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, AudMgr.GetSFXLevelVolume, 0.0f);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.UI, AudMgr.GetSFXLevelVolume, 0.0f);
    }
    public void InitVolume()
    {
        int vol = AudMgr.GetConfigMusicLevel();
        // Wraps each stored level into 0 to 2 and writes it back, so an out-of-range config value
        // of 5 becomes 2. The label is written twice, and the SFX level, written last, is what
        // shows.
        vol %= volumes.Length;

        VolumeText.text = volumes[vol];

        AudMgr.SetConfigMusicLevel(vol);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0.0f);

        vol = AudMgr.GetConfigSFXLevel();
        vol %= volumes.Length;

        VolumeText.text = volumes[vol];

        AudMgr.SetConfigSFXLevel(vol);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, AudMgr.GetSFXLevelVolume, 0.0f);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.UI, AudMgr.GetSFXLevelVolume, 0.0f);
    }

    // QUALITY
    public void ChangeQuality()
    {
        quality++;
        // SetQuality wraps the increment, so stepping past the last quality level returns to level
        // 0 before the value is saved.
        quality = SetQuality(quality);

        AudMgr.SetConfigQualityLevel(quality);
    }
    public int SetQuality(int i)
    {
        int q = i;
        string[] names = QualitySettings.names;
        // With six quality levels, an input of 6 becomes 0. The true argument to SetQualityLevel
        // asks Unity to apply expensive changes such as anti-aliasing too.
        q %= names.Length;

        Debug.Log("Quality Index: " + q);

        QualitySettings.SetQualityLevel(q, true);
        QualityText.text = names[q].ToUpper();

        return q;
    }
    
    // ROTATION
    public void ChangeRotation()
    {
        rotation++;
        // Toggles between 0 (LEFT) and 1 (RIGHT); the new value is applied at once and saved to
        // the config.
        rotation %= 2;

        SetRotation(rotation);
        AudMgr.SetConfigRotation(rotation);
    }
    void SetRotation(int i)
    {
        RotationText.text = rotations[i];
        if (i == 0)
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
        else
        {
            Screen.orientation = ScreenOrientation.LandscapeRight;
        }
    }
    #endregion

    #region Credit
    public void ShowCreditRoll(int i)
    {
        // In a ScrollRect, 1 is the top, so each opening starts at the beginning of the text.
        CreditContent.verticalNormalizedPosition = 1f;
        // 0 shows the credits text in the roll, 1 and 2 open external pages in the browser, and
        // any other value closes the roll.
        switch (i)
        {
            case 0:
                Header.text = CreditsTitle;
                Content.text = CreditsContent;
                CreditRoll.SetActive(true);
                break;
            case 1:
                Application.OpenURL("http://www.cylezo.com/privacy");
                break;
            case 2:
                Application.OpenURL("http://www.cylezo.com/eula");
                break;
            default:
                CreditRoll.SetActive(false);
                break;
        }
    }
    #endregion

    //                        //
    //        Update         //
    //                      //
    void Update()
    {
        // On Android the back button arrives as Escape, so it quits from the menu.
        if ( Input.GetKeyDown( KeyCode.Escape ) ) 
        {
            Application.Quit();
        }

        if (CreditRoll.activeSelf)
        {
            UpdateCreditRoll();
        }
    }
    void UpdateCreditRoll()
    {
        // Setting the velocity every frame keeps the credits scrolling at a steady 100 units per
        // second instead of slowing down as a ScrollRect normally does.
        CreditContent.velocity = new Vector2( 0f, 100f );
    }
}

/// <summary>
/// Simple class holding the configuration options
/// </summary>
[System.Serializable]
public class config
{
    /// <summary>
    /// Defaults are quality index 1, both volumes at 2 (HIGH) and rotation 0 (LEFT).
    /// </summary>
    public int quality = 1;
    public int sfxVolume = 2;
    public int musicVolume = 2;
    public int rotation = 0;

    /// <summary>
    /// XmlSerializer, imported by the menu file, needs a public parameterless constructor on any
    /// type it creates.
    /// </summary>
    public config()
    {

    }
}
