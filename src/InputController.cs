/*
 * Drives the in-game HUD and turns on-screen button presses into flags and animator parameters on
 * the current character held by GMRewrite. Each frame Update shows or hides the crosshair for the
 * control mode, gathers nearby interactable NPCs and swaps the main action button when their count
 * changes. It then refreshes the health, stamina and delayed lost-health bars. Attack and Roll act
 * on the NPC list that Update keeps. Static helpers reach the scene's single instance to write
 * race, score and lives text.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

public class InputController : MonoBehaviour
{

    public enum MainButtonType
    { JUMP, LANRILOR, CATCH, DIG, ATTACK }

    /// <summary>
    /// Backing field for the singleton. The getter falls back to a scene search when it is empty,
    /// so static helpers work even before this object's Awake has run.
    /// </summary>
    private static InputController _instance;
    public static InputController instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<InputController>();

            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    [Header("Main")]
    public GameObject GameplayContainer;
    public GameObject GamepauseContainer;

    [Header("Text")]
    public Text RacePlacement;
    public Text RaceTimer;
    public Text CenterScreenText;
    public Text Score;
    public Text PadTiltText;
    public Text MugshotName;
    public Text LivesText;

    [Header("Input")]
    public GameObject RunButton;
    public GameObject JoystickContainer;

    public GameObject ActionContainer;
    public GameObject PrimaryInteractionContainer;
    public GameObject SecondaryInteractionContainer;
    public Button JumpButton;
    public Button CatchButton;
    public Button LanrilorButton;
    public Button DigButton;
    public Button AttackButton;
    public Button PauseButton;
    
    [Header("Animators")]
    public Animator Interactions;
    public Animator Map;

    [Header("Images")]
    public Image crosshair;
    public Image HealthBar;
    public Image HealthLostBar;
    public Image StaminaBar;
    public Image MugshotImage;
    public Image SoundImage;
    public Image MusicImage;

    [Header("Extra")]
    public Joystick Joystick;
    public Sprite[] DogMugshots;
    public Color MugshotDefaultColor;

    [Header("Sprites")]
    public Sprite CrosshairOn;
    public Sprite CrosshairOff;
    public Sprite[] SoundSprites;
    public Sprite[] MusicSprites;

    public GameObject Burning;
    public GameObject HealthDamage;

    private Ray camRay;

    private Collider[] nearbyNPCs;
    private int lastLength;

    private int frame = 0;
    private int lostBarFrame = 0;

    private float oldHealth = 0;
    private bool menuOn = false;

    public bool tiltOn { get; set; }

    public ComicLine[] dialogue;
    
    /// <summary>
    /// Registers this component as the shared instance unless one is already found, then shows the
    /// stored sound and music levels.
    /// </summary>
    private void Awake ()
    {
        if (instance == null)
            instance = this;

        InitVolume();
    }

    void Update ()
    {
        // The crosshair is visible only in LOOK mode. Each branch checks activeSelf first, so
        // SetActive is not called again every frame.
        if (GMRewrite._controlMethod == (int)CMRewrite.LOOK)
        {
            if (!crosshair.gameObject.activeSelf)
                crosshair.gameObject.SetActive(true);
        }
        else
        {
            if (crosshair.gameObject.activeSelf)
                crosshair.gameObject.SetActive(false);
        }

        camRay = CameraRewrite.ShootRay();

        if (GMRewrite._controlMethod == (int)CMRewrite.LOOK)
        {
            RaycastHit hit;
            // A 1.5-unit probe along the camera ray. The crosshair shows CrosshairOn only while
            // that ray touches a collider tagged Catchable.
            if (Physics.Raycast(camRay, out hit, 1.5f))
            {
                if (hit.collider.tag == "Catchable")
                {
                    if (crosshair.sprite != CrosshairOn)
                        crosshair.sprite = CrosshairOn;
                }
                else
                {
                    if (crosshair.sprite != CrosshairOff)
                        crosshair.sprite = CrosshairOff;
                }
            }
            else
            {
                if (crosshair.sprite != CrosshairOff)
                    crosshair.sprite = CrosshairOff;
            }
        }

        // Collects colliders within 7.5 units on the NPCs layer. The result is then narrowed to
        // objects whose Entity allows special interactions.
        nearbyNPCs = Physics.OverlapSphere(GMRewrite.currentCharacter.transform.position, 7.5f, 1 << LayerMask.NameToLayer("NPCs"));

        var colliders = nearbyNPCs.ToList().FindAll(new Predicate<Collider>(x =>
        {
            var npc = x.GetComponent<Entity>();
            return npc && npc.allowSpecialInteractions;
        }));

        nearbyNPCs = colliders.ToArray();

        var lengthsAreDifferent = nearbyNPCs.Length != lastLength;

        // The button is swapped only when the count changes. For example, going from 0 to 2 NPCs
        // shows ATTACK, 2 to 3 changes nothing, and 3 to 0 restores JUMP. A button set elsewhere
        // stays until the count next changes.
        if (lengthsAreDifferent)
        {
            if (nearbyNPCs.Length > 0)
                ChangeMainButton(MainButtonType.ATTACK);
            else
                ChangeMainButton(MainButtonType.JUMP);
        }

        lastLength = nearbyNPCs.Length;

        UpdateHealthAndStamina();
    }

    /// <summary>
    /// Bars are scaled on Y by current/max, so 30 of 120 health gives a scale of 0.25. The main
    /// bars refresh every fifth frame. The lost-health bar lags behind to show recent damage,
    /// driven by lostBarFrame.
    /// </summary>
    private void UpdateHealthAndStamina ()
    {
        frame++;
        lostBarFrame++;

        if (frame % 5 == 0)
        {
            if (GMRewrite.currentCharacter)
            {
                float delta = oldHealth - GMRewrite.currentCharacter.Health.currentValue;
                // If health fell since the last sample, lostBarFrame restarts at 1, so the lost
                // bar waits 29 more frames before it catches up. If health rose, the counter
                // becomes 0, and the check below updates the lost bar in this same call.
                if (delta > 0)
                    lostBarFrame = 1;
                else if (delta < 0)
                    lostBarFrame = 0;

                (HealthBar.transform as RectTransform).localScale = new Vector3(1f, GMRewrite.currentCharacter.Health.currentValue / GMRewrite.currentCharacter.Health.maxValue, 1f);
                (StaminaBar.transform as RectTransform).localScale = new Vector3(1f, GMRewrite.currentCharacter.Stamina.currentValue / GMRewrite.currentCharacter.Stamina.maxValue, 1f);

                oldHealth = GMRewrite.currentCharacter.Health.currentValue;
            }

            // Both counters are reset after use. They only ever count up to 5 and 30, even when
            // there is no current character.
            frame = 0;
        }

        if (lostBarFrame % 30 == 0)
        {
            if (GMRewrite.currentCharacter)
                (HealthLostBar.transform as RectTransform).localScale = new Vector3(1f, GMRewrite.currentCharacter.Health.currentValue / GMRewrite.currentCharacter.Health.maxValue, 1f);

            lostBarFrame = 0;
        }
    }
    
    // Bool toggles

    public void TogglePause ()
    {
        // Pausing is refused while GMRewrite blocks control changes. When allowed, the pause flag
        // flips, the music pauses, the SFX mixer drops to its minimum and the mugshot is refreshed
        // for the pause screen. The gameplay and pause containers swap, and timeScale 0 stops
        // everything driven by delta time, including the score count-up.
        if (GMRewrite.canChangeControl)
        {
            GMRewrite.paused ^= true;

            AudMgr.PauseBGM(GMRewrite.paused);
            AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, GMRewrite.paused ? AudMgr.GetMinimumVolume : AudMgr.GetSFXLevelVolume, 0f);

            instance.ChangeMugshotByID(GMRewrite.currentCharacter.GetEntityID());

            GameplayContainer.SetActive(!GMRewrite.paused);
            GamepauseContainer.SetActive(GMRewrite.paused);

            Time.timeScale = GMRewrite.paused ? 0 : 1;
        }
    }
    
    public void ToggleInteractionMenu ()
    {
        // Exactly one of the two interaction containers is active after each call.
        menuOn ^= true;

        if (menuOn)
        {
            SecondaryInteractionContainer.SetActive(true);
            PrimaryInteractionContainer.SetActive(false);
        }
        else
        {
            SecondaryInteractionContainer.SetActive(false);
            PrimaryInteractionContainer.SetActive(true);
        }
    }

    public void ToggleControlMethod()
    {
        // Flips between TILT and PAD. Any other control mode active at the time is replaced by one
        // of these two.
        tiltOn ^= true;

        if (tiltOn)
        {
            GMRewrite.ChangeControlMethod((int)CMRewrite.TILT);
        }
        else
        {
            GMRewrite.ChangeControlMethod((int)CMRewrite.PAD);
        }
    }

    /// <summary>
    /// The joystick and the run button are mutually exclusive; the label names the active scheme.
    /// </summary>
    public void TogglePadTiltUI (bool pad)
    {
        JoystickContainer.SetActive(pad);
        RunButton.SetActive(!pad);

        PadTiltText.text = pad ? "JOYSTICK" : "TILT";
    }
    
    public void ToggleMap (bool b)
    {
        // The highlighted map doubles the minimap camera's orthographic size from 150 to 300, so
        // it covers twice the width.
        if (b)
        {
            Map.SetTrigger("Highlighted");
            Minimap2ElectricBoogaloo.instance.camera.orthographicSize = 300;
        }
        else
        {
            Map.SetTrigger("Normal");
            Minimap2ElectricBoogaloo.instance.camera.orthographicSize = 150;
        }
    }

    private void InitVolume ()
    {
        // The stored levels are used directly as sprite indices, so each must be below its array's
        // length.
        int sfx = AudMgr.GetConfigSFXLevel();
        int music = AudMgr.GetConfigMusicLevel();

        SoundImage.sprite = SoundSprites[sfx];
        MusicImage.sprite = MusicSprites[music];
    }

    public void ChangeSFXVolume ()
    {
        var i = AudMgr.GetConfigSFXLevel();
        // Cycles through levels with wraparound. With four sprites, level 3 goes back to 0. The
        // new level is saved, then applied to both the SFX and UI mixers.
        i = (i + 1) % SoundSprites.Length;

        SoundImage.sprite = SoundSprites[i];
        AudMgr.SetConfigSFXLevel(i);

        AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, AudMgr.GetSFXLevelVolume, 0f);
        AudMgr.FadeMixerVolume(AudMgr.Mixer.UI, AudMgr.GetSFXLevelVolume, 0f);
    }

    public void ChangeMusicVolume ()
    {
        var i = AudMgr.GetConfigMusicLevel();
        // Same cycling as the SFX level, but applied only to the music mixer.
        i = (i + 1) % MusicSprites.Length;

        MusicImage.sprite = MusicSprites[i];
        AudMgr.SetConfigMusicLevel(i);

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
    }

    public void RestartMission ()
    {
        // Called while paused, TogglePause restores time scale 1 and the gameplay UI. The
        // character's actions are then cancelled before the mission restarts. With no mission
        // running, nothing happens.
        if (GMRewrite.currentMission != null)
        {
            TogglePause();
            (GMRewrite.currentCharacter as PlayerController).CancelEverything(false);
            GMRewrite.currentMission.RestartMission();
        }
    }

    public void ExitMission ()
    {
        if (GMRewrite.currentMission != null)
        {
            // Same unpause and cancel steps as a restart, then the mission hands control back to
            // free roam.
            TogglePause();
            (GMRewrite.currentCharacter as PlayerController).CancelEverything(false);
            GMRewrite.currentMission.ExitToFreeroam();
        }
    }

    public void Quit()
    {
        TogglePause();
        // A save that fails with UnauthorizedAccessException is only logged, so quitting still
        // stops the music and loads scene index 2.
        try
        {
            GMRewrite.SaveGame();
        }
        catch (System.UnauthorizedAccessException e)
        {
            Debug.LogError(e, this);
        }

        AudMgr.StopBGM();

        SceneManager.LoadScene(2);
    }

    public void ChangeMugshotByID (int i)
    {
        // The index selects both the character name and, when it is within range, a mugshot. For
        // example, with three mugshots, index 4 gets a null sprite tinted MugshotDefaultColor.
        // Index 1 gets its sprite with a white tint.
        var characterName = GMRewrite.availableCharacters[i].EntityName;

        Sprite mugshot = null;

        MugshotImage.color = MugshotDefaultColor;

        if (i < DogMugshots.Length)
        {
            MugshotImage.color = Color.white;
            mugshot = DogMugshots[i];
        }

        ChangeMugshot(mugshot, characterName);
    }

    private void ChangeMugshot (Sprite mugshot, string characterName)
    {
        MugshotName.text = characterName.ToUpper();
        MugshotImage.sprite = mugshot;
    }

    public void SetScore (int old, int current)
    {
        StartCoroutine(UpdateScore(old, current));
    }

    /// <summary>
    /// Counts the displayed score from old to current over about one second of scaled time. Lerp
    /// clamps past 1, and the final line writes the exact value. "N0" adds group separators, so
    /// 12345 shows as 12,345.
    /// </summary>
    private IEnumerator UpdateScore (int old, int current)
    {
        float value = 0;

        while (value < 1)
        {
            value += Time.deltaTime;
            Score.text = Mathf.Lerp(old, current, value).ToString("N0");

            yield return null;
        }
        Score.text = current.ToString("N0");

        yield return null;
    }

    public void ChangeMainButton (MainButtonType type)
    {
        GameObject[] buttons = new GameObject[] 
        {
            JumpButton.gameObject,
            LanrilorButton.gameObject,
            CatchButton.gameObject,
            DigButton.gameObject,
            AttackButton.gameObject
        };

        int index = 0;

        // Indices follow the order of the buttons array, which is not the enum's declaration
        // order, so the switch keeps LANRILOR and CATCH on the right objects.
        switch (type)
        {
            case MainButtonType.JUMP:
                index = 0;
                break;
            case MainButtonType.LANRILOR:
                index = 1;
                break;
            case MainButtonType.CATCH:
                index = 2;
                break;
            case MainButtonType.DIG:
                index = 3;
                break;
            case MainButtonType.ATTACK:
                index = 4;
                break;
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            // Leaves exactly one main button active. The index stays 0 (jump) if no case matches.
            buttons[i].SetActive(index == i);
        }
    }

    public void ChangeMainButton (bool value, MainButtonType ifTrue, MainButtonType ifFalse)
    {
        if (value)
            ChangeMainButton(ifTrue);
        else
            ChangeMainButton(ifFalse);
    }

    public static void SetRaceTime (float seconds)
    {
        // Negative seconds clear the timer. For 125.5: (int)125.5 / 60 gives 2 minutes, the
        // remainder is 5.5, and the text reads "2:05.50".
        if (seconds < 0)
        {
            instance.RaceTimer.text = string.Empty;
            return;
        }

        var min = (int)seconds / 60;
        seconds %= 60;

        var text = min + ":" + seconds.ToString("00.00");

        instance.RaceTimer.text = text;
    }

    public static void SetRacePlacement (int place)
    {
        // Negative and zero places both clear the text. Otherwise the number gets an English
        // ordinal suffix, so 1 gives "1st", 2 gives "2nd", 3 gives "3rd" and 5 gives "5th".
        if (place < 0)
        {
            instance.RacePlacement.text = string.Empty;
            return;
        }

        var text = place.ToString("N0");

        switch(place)
        {
            default:
                text += "th";
                break;
            case 1:
                text += "st";
                break;
            case 2:
                text += "nd";
                break;
            case 3:
                text += "rd";
                break;
            case 0:
                text = string.Empty;
                break;
        }

        instance.RacePlacement.text = text;
    }

    public static void SetRacePlacement (int place, int total)
    {
        // Plain fraction with no clearing rule; place 3 of 8 shows "3/8".
        var placeText = place + "/" + total;

        instance.RacePlacement.text = placeText;
    }

    public static void SetLives (int lives)
    {
        instance.LivesText.text = ("lives: " + lives).ToUpper();
    }

    #region Button Input

    public void Walking ()
    {
        // Toggles walking, and also ends any reverse and stands the character up from sitting.
        GMRewrite.currentCharacter.walking ^= true;

        GMRewrite.currentCharacter.reverse = false;
        GMRewrite.currentCharacter.anim.SetBool("Sitting", false);
    }

    public void Running (bool b)
    {
        // Holding run forces walking on as well; releasing only clears running.
        if (GMRewrite.currentCharacter.canMove)
        {
            GMRewrite.currentCharacter.walking = true;
            GMRewrite.currentCharacter.running = b;

            GMRewrite.currentCharacter.anim.SetBool("Sitting", false);
        }
    }

    public void Sprint ()
    {
        // Sprinting starts only when the character can move, is outside a sniff zone and is not
        // already sprinting. The sniff zone check casts to PlayerController.
        if (GMRewrite.currentCharacter.canMove && (GMRewrite.currentCharacter as PlayerController).sniffZone == null && !GMRewrite.currentCharacter.sprinting)
            GMRewrite.currentCharacter.StartSprint();
    }
    
    public void Jump ()
    {
        var c = GMRewrite.currentCharacter;
        var p = c as PlayerController;

        // Only a grounded PlayerController outside a sniff zone, not digging and not already
        // jumping, gets the jumping flag and jump sound.
        if (p && p.canMove && p.sniffZone == null && !p.digging && c.ccont.isGrounded && !c.jumping)
        {
            c.jumping = true;

            AudMgr.PlaySFX(AudMgr.instance.jump);
        }
    }

    public void Attack ()
    {
        // Uses the filtered NPC list from the most recent Update, not a fresh overlap.
        Attack(GMRewrite.currentCharacter, nearbyNPCs);
    }

    private void Attack(Entity player, Collider[] colliders)
    {
        // The attack animation plays even when no NPC is nearby.
        player.anim.SetTrigger("AttackJumping");
        
        foreach (var c in colliders)
        {
            // Skips the attacker's own collider. Each other collider with an Entity is staggered
            // relative to the current character's transform.
            if (c.gameObject == player.gameObject)
                continue;

            Entity entity;
            if(entity = c.GetComponent<Entity>())
            {
                NPC_StaggerTrigger.Stagger(entity, GMRewrite.currentCharacter.transform);
            }
        }
    }

    public void Catch ()
    {
        GMRewrite.currentCharacter.catchBaddie = true;
    }

    public void Roll ()
    {
        var player = GMRewrite.currentCharacter as PlayerController;

        // Rolling needs movement allowed, no sprint and no sniff zone. The same nearby NPC list
        // then receives the roll stagger.
        if (player.canMove && !player.sprinting && player.sniffZone == null)
        {
            player.Roll();

            foreach (var c in nearbyNPCs)
            {
                if (c.gameObject == player.gameObject)
                    continue;

                Entity entity;
                if (entity = c.GetComponent<Entity>())
                {
                    NPC_RollTrigger.Stagger(entity, GMRewrite.currentCharacter);
                }
            }
        }
    }

    public void Dig ()
    {
        if (GMRewrite.currentCharacter.canMove)
        {
            // Sniffing is cleared first, so dig never starts with the sniff pose still set.
            GMRewrite.currentCharacter.anim.SetBool("Sniff", false);
            (GMRewrite.currentCharacter as PlayerController).Dig();
        }
    }

    public void Bark ()
    {
        if (GMRewrite.currentCharacter.canMove && (GMRewrite.currentCharacter as PlayerController).sniffZone == null)
        {
            GMRewrite.currentCharacter.Bark();
        }        
    }

    public void Sniff ()
    {
        var playerRef = GMRewrite.currentCharacter as PlayerController;

        if (playerRef.canMove)
        {
            // Inside a sniff zone with tries left, control method 4 starts SniffExit. Any other
            // method hides pause, points the camera at the zone's first child and locks control.
            // With no tries left, the dialogue plays from its first line. Outside a zone, the
            // sniff pose toggles only below half max speed while not walking.
            if (playerRef.sniffZone)
            {
                if (playerRef.sniffZone.GetComponent<SniffZone>().mission07Extension.tries > 0)
                {
                    switch (GMRewrite._controlMethod)
                    {
                        default:
                            PauseButton.gameObject.SetActive(false);

                            CameraRewrite.instance.SetTarget(playerRef.sniffZone.GetChild(0));
                            GMRewrite.ChangeControlMethod((int)CMRewrite.LOCKED);
                            break;
                        case 4:
                            StartCoroutine(SniffExit());
                            break;
                    }
                }
                else
                {
                    DialogueComic.instance.DisplayDialogue(dialogue, 0, () => { });
                }
            }
            else if (playerRef.Speed.currentValue < playerRef.Speed.maxValue / 2 && !playerRef.walking)
            {
                bool sniffing = GMRewrite.currentCharacter.anim.GetBool("Sniff");

                // The sniff sound plays only when sniffing is being switched on.
                if (!sniffing)
                    AudMgr.PlaySFX(AudMgr.instance.sniffing);

                GMRewrite.currentCharacter.anim.SetBool("Sniff", !sniffing);
            }
        }
    }

    public void Crawl()
    {
        var playerRef = GMRewrite.currentCharacter as PlayerController;

        if (playerRef.canMove)
        {
            // Crawl always cancels sniffing. Laying then toggles under the same zone, speed and
            // walking rules as the sniff pose.
            GMRewrite.currentCharacter.anim.SetBool("Sniff", false);

            if (playerRef.sniffZone == null)
            {
                if (playerRef.Speed.currentValue < playerRef.Speed.maxValue / 2 && !playerRef.walking)
                {
                    bool laying = playerRef.anim.GetBool("Laying");
                    playerRef.anim.SetBool("Laying", !laying);
                }
            }
        }
    }

    public void Sit ()
    {
        Debug.Log("SIT");

        if (GMRewrite.currentCharacter.canMove)
        {
            // Sitting is only set here; Walking and Running clear it.
            GMRewrite.currentCharacter.anim.SetBool("Sitting", true);
        }    
    }

    public void Reversing(bool b)
    {
        // Holding reverse sets both walking and reverse; releasing clears both.
        GMRewrite.currentCharacter.walking = b;
        GMRewrite.currentCharacter.reverse = b;
    }

    public void FPLook()
    {
        if (GMRewrite.currentCharacter.canMove && GMRewrite.currentCharacter.GetComponent<PlayerController>().sniffZone == null)
        {
            if (GMRewrite.canChangeControl)
            {
                // Control method 2 returns to the previous method; any other method enters LOOK.
                // Both need movement allowed, no sniff zone, and permission from GMRewrite to
                // change control.
                switch (GMRewrite._controlMethod)
                {
                    default:
                        GMRewrite.ChangeControlMethod((int)CMRewrite.LOOK);
                        break;
                    case 2:
                        GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);
                        break;
                }
            }
        }
    }

    public void FPCatch()
    {
        var cameraRay = CameraRewrite.ShootRay();
        
        RaycastHit hit;
        // Tests the ray cached by Update with the same 1.5-unit reach as the crosshair check. A
        // catch is flagged when the crosshair would show CrosshairOn.
        if (Physics.Raycast(camRay, out hit, 1.5f))
        {
          if (hit.collider.tag == "Catchable")
          {
            GMRewrite.currentCharacter.catchObject = true;
          }
        }

        Debug.DrawRay(cameraRay.origin, cameraRay.direction);
    }
    #endregion

    // COROUTINES

    private IEnumerator BarkSoundSync (float animDelay)
    {
        var clip = (GMRewrite.currentCharacter as PlayerController).barkClip;

        if (animDelay >= 0f)
        {
            AudMgr.PlaySFX(clip);
        }
        else
        {
            GMRewrite.currentCharacter.anim.SetTrigger("Barking");
        }

        yield return new WaitForSeconds(Mathf.Abs(animDelay));

        if (animDelay >= 0f)
        {
            GMRewrite.currentCharacter.anim.SetTrigger("Barking");
        }
        else
        {
            AudMgr.PlaySFX(clip);
        }
    }
    
    private IEnumerator SniffExit ()
    {
        // The camera target returns to the character under a follow mode with zero smoothing, so
        // it snaps back at once. After a short wait, the previous control method is restored, one
        // try is used and the pause button reappears.
        CameraRewrite.instance.SetTarget(GMRewrite.currentCharacter.transform);

        FollowCameraMode transition = new FollowCameraMode();
        transition.timeToSmooth = 0f;

        CameraRewrite.instance.SetMovementMode(transition);

        yield return new WaitForSeconds(0.01f);

        GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);

        (GMRewrite.currentCharacter as PlayerController).sniffZone.root.GetComponent<Mission07Extension>().tries--;
        PauseButton.gameObject.SetActive(true);
    }

    private IEnumerator Unearth ()
    {
        yield return new WaitForSeconds(1.5f);

        (GMRewrite.currentCharacter as PlayerController).sniffTarget.GetComponent<MeshRenderer>().enabled = true;
    }

    public void Pause()
    {
        // Guarded so that an already paused game is not unpaused by TogglePause.
        if (!GMRewrite.paused)
            TogglePause();
    }

    private void OnApplicationPause(bool paused)
    {
        if (AdsWrapper.isShowing)
            return;
        //  Toggles pause behavior if player is attempting to leave application

        if (paused)
        {
            // The game is not paused while the accessory shop is open or a purchase is in
            // progress. Returning to the app never unpauses it automatically.
            if (AccessoryShop.instance != null)
            {
                if (AccessoryShop.instance.isEnabled)
                    return;
            }

            if (Purchaser.instance != null)
            {
                if (Purchaser.instance.isPurchasing)
                    return;
            }

            Pause();
        }
    }
}
