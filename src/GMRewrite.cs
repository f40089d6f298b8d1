/*
 * Holds the game's shared static state (character roster, unlocks, purchases, accessories, score,
 * control mode and tutorial flags) and saves it to and loads it from "SaveData.sav" through
 * Serializer. The roster is found lazily from the scene's PlayerController objects.
 * ChangeCharacter hides every character, shows one, points the camera at it and reapplies its hat
 * and shirt. SaveGame builds a fresh SaveData from the statics and the live characters. LoadGame
 * only reads the file into currentSave; ApplyLoadedProperties then pushes that save into the
 * statics, characters, missions, shop, refill timers and UI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class GMRewrite
{
// PUBLIC

    public static bool paused = false;
    public static bool spawnNPCs = true;
    /// <summary>
    /// -1 is the value NewSaveData resets to; SaveGame stores it and ApplyLoadedProperties restores
    /// it.
    /// </summary>
    public static int spawnPoint = -1;

    /// <summary>
    /// Sizes the accessories and Stats arrays; SaveGame writes per-character stats and equipment
    /// only when the roster has exactly this many entries.
    /// </summary>
    public const int NUMBER_OF_CHARACTERS = 8;

    /// <summary>
    /// On first read this collects every PlayerController in the scene. NewSaveData sets it to null
    /// so the next read searches again.
    /// </summary>
    public static Entity[] availableCharacters
    {
        get
        {
            if (_availableCharacters == null) _availableCharacters = UnityEngine.Object.FindObjectsOfType<PlayerController>();
            return _availableCharacters;
        }
        set
        { _availableCharacters = value; }
    }

    /// <summary>
    /// Indexed by character ID, so characters 0, 1, 2 and 6 start unlocked.
    /// </summary>
    public static readonly bool[] defaultUnlockedCharacters = new bool[] { true, true, true, false, false, false, true, false };
    /// <summary>
    /// Starts as a copy of the defaults, so an unlock here leaves defaultUnlockedCharacters as it is.
    /// </summary>
    public static bool[] unlockedCharacters = (bool[])defaultUnlockedCharacters.Clone();


    /// <summary>
    /// Only character 0 starts purchased. NewSaveData sets this to null, and a loaded save replaces
    /// it only when its own array is non-null.
    /// </summary>
    public static bool[] purchasedCharacters = new bool[] { true, false, false ,false,false,false, false, false };


    /// <summary>
    /// Per-character accessory IDs used when saving; SaveGame writes the live equipment into a
    /// copy, so they stay at these values after a save.
    /// </summary>
    public static int[] defaultEquippedAccessories = new int[]
    {
        -1,
        200,
        201,
        -1,
        -1,
        -1,
        -1,
        -1
    };
    /// <summary>
    /// Every character starts with no shirt (-1); like the accessory defaults, SaveGame copies this
    /// before filling in live values.
    /// </summary>
    public static int[] defaultEquippedShirts = new int[]
    {
        -1,
        -1,
        -1,
        -1,
        -1,
        -1,
        -1,
        -1
    };
    /// <summary>
    /// One row per character ID. Each row starts null and is filled only when ApplyLoadedProperties
    /// assigns the saved arrays.
    /// </summary>
    public static Accessory[][] accessories = new Accessory[NUMBER_OF_CHARACTERS][];

    /// <summary>
    /// Returns null rather than throwing for a missing table, an out-of-range character or index,
    /// or a null row.
    /// </summary>
    public static Accessory GetAccessoryData(int playerID,int index)
    {
        if (accessories == null) return null;
        if (playerID < 0 || playerID >= accessories.Length) return null;
        if (accessories[playerID] == null) return null;
        if (index < 0 || index >= accessories[playerID].Length) return null;
        return accessories[playerID][index];
    }
    /// <summary>
    /// Scans that character's row in index order and returns the first entry whose ID matches, or
    /// null when none does.
    /// </summary>
    public static Accessory GetAccessoryDataByID(int playerID, int accessoryID)
    {
        if (playerID < 0 || playerID >= accessories.GetLength(0)) return null;
        for (int i = 0; i < accessories[playerID].Length; i++)
        {
            var acc = GetAccessoryData(playerID, i);
            if (acc.ID == accessoryID) return acc;
        }
        return null;

    }

    /// <summary>
    /// Returns the scene instance from AccessoryInstanceContainer rather than the Accessory data in
    /// the accessories table.
    /// </summary>
    public static AccessoryMB GetAccessory(int playerID, int index)
    {
        return AccessoryInstanceContainer.instance.GetAccessoryInstance(playerID, index);
    }
    public static AccessoryMB GetAccessoryByID(int playerID, int accessoryID)
    {
        return AccessoryInstanceContainer.instance.GetAccessoryInstanceByID(playerID, accessoryID);
    }
    /// <summary>
    /// The existing item of the same type is removed first, so a character carries at most one
    /// tracked hat and one tracked shirt; passing null only removes it. A temporary copy is
    /// instantiated and its skinned mesh is moved onto the player through SkinnedMeshTools (the
    /// first result is kept). The attached part gets the player's layer so the same cameras render
    /// it, and then the copy is destroyed. The stored reference is what DestroyCurrentAccessory
    /// later removes.
    /// </summary>
    public static void ApplyAccessory(Entity player, GameObject accessory, Accessory.AccessoryType type)
    {
        DestroyCurrentAccessory(player,type);
        if (accessory == null)
        {
            Debug.Log("Returning");
            return;
        }
        var copy = GameObject.Instantiate(accessory, Vector3.zero, Quaternion.identity);
        var attached = SkinnedMeshTools.AddSkinnedMeshTo(copy, player.transform, true)[0];
        attached.gameObject.layer = player.gameObject.layer;
        GameObject.Destroy(copy);
        switch (type)
        {
            case Accessory.AccessoryType.HAT:
                player.accessoryReference = attached;
                break;
            case Accessory.AccessoryType.SHIRT:
                player.shirtReference = attached;
                break;
        }
    }
    /// <summary>
    /// Uses Unity's object truth test, so a reference that is null or already destroyed is skipped.
    /// Clearing the field stops a second destroy of the same object.
    /// </summary>
    public static void DestroyCurrentAccessory(Entity player, Accessory.AccessoryType type)
    {
        switch (type)
        {
            case Accessory.AccessoryType.HAT:
                if (player.accessoryReference) { GameObject.Destroy(player.accessoryReference); player.accessoryReference = null; }
                break;
            case Accessory.AccessoryType.SHIRT:
                if (player.shirtReference) { GameObject.Destroy(player.shirtReference); player.shirtReference = null; }
                break;
        }
    }
    #region Character
    public static int GetCurrentCharacterID()
    {
        return _currentCharacterID;
    }
    /// <summary>
    /// Records the ID only. The visible character changes on the next currentCharacter read after
    /// _currentCharacter is null, or on the next ChangeCharacter call.
    /// </summary>
    public static void SetCurrentCharacterID(int id)
    {
        _currentCharacterID = id;
    }
    public static Entity currentCharacter
    {
        get
        {
            // On the first read after a reset, this switches to the stored ID, which activates
            // that character and sets up the camera and accessories.
            if (_currentCharacter == null) _currentCharacter = ChangeCharacter(_currentCharacterID);
            return _currentCharacter;
        }
        set
        { _currentCharacter = value; }
    }

    /// <summary>
    /// characterID must be a valid index into availableCharacters. Every character is deactivated
    /// first; a destroyed one raises MissingReferenceException, which is logged and skipped. The
    /// current character must be assigned before ApplyAccessories runs, because that method reads
    /// _currentCharacter.
    /// </summary>
    public static Entity ChangeCharacter(int characterID)
    {
        _currentCharacterID = characterID;
        for (int i = 0; i < availableCharacters.Length; i++ )
        {

            try
            {
                var obj = availableCharacters[i].gameObject;
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
            catch (MissingReferenceException e)
            {
                Debug.LogWarning(e);
            }
        }
        currentCharacter = availableCharacters[characterID];
        currentCharacter.gameObject.SetActive(true);
        CameraRewrite.instance.SetTarget(_currentCharacter.transform);
        ApplyAccessories(currentCharacter);
        return _currentCharacter;
    }
    /// <summary>
    /// Works on _currentCharacter and _currentCharacterID, not on e. The equipped hat and shirt IDs
    /// are resolved to scene instances, and a slot whose lookup returns null is left as it is.
    /// </summary>
    public static void ApplyAccessories(Entity e)
    {
        var equippedAccessory = GetAccessoryByID(_currentCharacterID, _currentCharacter.equippedAccessory);
        if (equippedAccessory != null)
        {
            ApplyAccessory(_currentCharacter, equippedAccessory.gameObject, equippedAccessory.accessory.type);
        }
        var equippedShirt = GetAccessoryByID(_currentCharacterID, _currentCharacter.equippedShirt);
        if (equippedShirt != null)
        {
            ApplyAccessory(_currentCharacter, equippedShirt.gameObject, equippedShirt.accessory.type);
        }
    }
    #endregion
    public static int GetScore()
    {
        return _score;
    }
    /// <summary>
    /// With no InputController, nothing happens and the score is not even stored. The label is set
    /// from the old score (formatted "N0", for example 12345 becomes "12,345" in a culture that
    /// uses commas), and InputController.SetScore gets the old and new values before _score
    /// changes.
    /// </summary>
    public static void SetScore(int score)
    {
        if(!InputController.instance) return;
        InputController.instance.Score.text = _score.ToString("N0");
        InputController.instance.SetScore(_score,score);
        _score = score;
    }
    /// <summary>
    /// Does nothing when the scene has no InputController.
    /// </summary>
    public static void SetLives(int lives)
    {
        if (!InputController.instance) return;
        InputController.SetLives(lives);
    }
    #region SaveData

    /// <summary>
    /// Holds the SaveData most recently written by SaveGame or read by LoadGame; the parameterless
    /// Apply methods use it.
    /// </summary>
    private static SaveData currentSave;

    public static bool FinishedTutorial = false;
    public static bool tutorialHealthLost = false;
    public static bool tutorialStaminaLost = false;

    /// <summary>
    /// Resets the statics to a fresh game and then calls SaveGame at once, so the save file is
    /// overwritten with the new state. Setting availableCharacters and _currentCharacter to null
    /// makes the roster and the active character be found again on next use. Music and SFX levels
    /// go back to 2.
    /// </summary>
    public static void NewSaveData()
    {
        currentSave = null;
        availableCharacters = null;

        // A copy of the defaults, so later unlocks leave the defaults as they are.
        unlockedCharacters = (bool[])defaultUnlockedCharacters.Clone();
        purchasedCharacters = null;
        _currentCharacter = null;
        _currentCharacterID = 0;
        _method = CMRewrite.PAD;
        _controlMethod = (int)CMRewrite.PAD;
        _previousMethod = 0;
        _score = 0;
        DayNightManager.currentTimeOfDayID = 0;
        spawnPoint = -1;

        FinishedTutorial = false;

        tutorialHealthLost = false;
        tutorialStaminaLost = false;

        freeBonesCount = 0;

        EE_InsideBuildingTrigger.Triggered = false;
        starter_pointTrigger.Triggered = false;

        AudMgr.SetConfigMusicLevel(2);
        AudMgr.SetConfigSFXLevel(2);

        SaveGame();

    }
    public static SaveData GetCurrentSave()
    {
        return currentSave;
    }

    public static int freeBonesCount = 0;

    /// <summary>
    /// Only TILT or PAD is stored as the control method. TILT is stored when TILT is active, or
    /// when LOOK was entered from TILT (for example _controlMethod LOOK with _previousMethod TILT);
    /// any other combination is stored as PAD.
    /// </summary>
    public static void SaveGame()
    {
        SaveData data = new SaveData();
        // Save Character
        data.CurrentCharacter = _currentCharacterID;
        
        // Save default control method
        if (_controlMethod == (int)CMRewrite.TILT || (_controlMethod == (int)CMRewrite.LOOK && _previousMethod == (int)CMRewrite.TILT))
        {
            data.ControlMethod = (int)CMRewrite.TILT;
        }
        else
        {
            data.ControlMethod = (int)CMRewrite.PAD;
        }

        // Save Points
        data.Score = _score;


        //Save Bone Button Time
        data.BoneButtonTimes = AccessoryShop.GetBoneTimes();


        // Save Exclusive data
        data.UnlockedDogs = unlockedCharacters;
        // These are the live arrays, not copies, so later unlocks or purchases also change the
        // SaveData held in currentSave.
        data.PurchasedDogs = purchasedCharacters;

        // Save Accessories
        data.Accessories = accessories;

        // Rows stay null when the roster is not full size; ApplyLoadedProperties skips null rows.
        data.Stats = new Stat[NUMBER_OF_CHARACTERS][];

        // Copies of the default arrays, so the loop below leaves the defaults as they are.
        data.EquippedAccessory = (int[])defaultEquippedAccessories.Clone();
        data.EquippedShirt = (int[])defaultEquippedShirts.Clone();
        if (availableCharacters != null && availableCharacters.Length == NUMBER_OF_CHARACTERS)
        {
            for (int i = 0; i < NUMBER_OF_CHARACTERS; i++)
            {
                var c = availableCharacters[i];
                // The order Health, Stamina, Speed, Sprint, Endurance, Agility, Jump must match
                // the indexes 0 to 6 that ApplyLoadedProperties reads back.
                data.Stats[i] = new Stat[] { c.Health, c.Stamina, c.Speed, c.Sprint, c.Endurance, c.Agility, c.Jump };
                data.EquippedAccessory[i] = c.equippedAccessory;
                data.EquippedShirt[i] = c.equippedShirt;
            }    
        }


        // Any exception, for example when the scene has no MissionTracker, is swallowed and
        // CompletedMissions keeps its default value.
        try
        {
            data.CompletedMissions = MissionTracker.instance.GetMissionsCompleted();
        }
        catch
        {
            
        }

        data.BonusPoints = EE_InsideBuildingTrigger.Triggered;
        data.StarterBonusPoints = starter_pointTrigger.Triggered;
        data.TimeOfDay = DayNightManager.currentTimeOfDayID;
        data.SpawnPoint = spawnPoint;

        // Refill timers are saved only when a RefillTracker exists.
        if (RefillTracker.instance)
        {
            data.HealthRefillTimer = RefillTracker.instance.GetHealthTime();
            data.StaminaRefillTimer = RefillTracker.instance.GetStaminaTime();
        }

        // This timestamp lets RefillTracker.CalculateTimeDifference credit the real time that
        // passed between saving and loading.
        data.CurrentTime = System.DateTime.Now;


        data.FinishedTutorial = FinishedTutorial;
        data.tutorialHealthLost = tutorialHealthLost;
        data.tutorialStaminaLost = tutorialStaminaLost;

        data.FreeBonesCount = freeBonesCount;

        // Write to file
        Serializer.Save<SaveData>("SaveData.sav", data);
        // currentSave is replaced only after Serializer.Save returns.
        currentSave = data;
    }

    /// <summary>
    /// Only reads the file and keeps it in currentSave; nothing takes effect until
    /// ApplyLoadedProperties runs.
    /// </summary>
    public static SaveData LoadGame()
    {
        SaveData data = Serializer.Load<SaveData>("SaveData.sav");
        currentSave = data;
        return currentSave;
    }




    public static void ApplyLoadedProperties()
    {
        ApplyLoadedProperties(currentSave);
    }
    /// <summary>
    /// A null save does nothing. The character ID is set before ChangeControlMethod because that
    /// call reads currentCharacter, which lazily activates the character with this ID.
    /// </summary>
    public static void ApplyLoadedProperties(SaveData data)
    {
        if (data == null) return;

        if (data.UnlockedDogs != null) unlockedCharacters = data.UnlockedDogs;
        if (data.PurchasedDogs != null) purchasedCharacters = data.PurchasedDogs;

        // Load Character Stuff
        SetCurrentCharacterID(data.CurrentCharacter);
        _controlMethod = data.ControlMethod;
        _previousMethod = data.ControlMethod;
        // Has no effect while canChangeControl is false, but _controlMethod and _previousMethod
        // still hold the saved value.
        ChangeControlMethod(_controlMethod);

        accessories = data.Accessories;

        // Expects the saved EquippedAccessory and EquippedShirt arrays to have at least as many
        // entries as the roster.
        for (int i = 0; i < availableCharacters.Length; i++)
        {
            Entity c = availableCharacters[i];
            c.equippedAccessory = data.EquippedAccessory[i];
            c.equippedShirt = data.EquippedShirt[i];
            if (data.Stats != null && data.Stats[i] != null)
            {
                c.Health = data.Stats[i][0];
                c.Stamina = data.Stats[i][1];
                c.Speed = data.Stats[i][2];
                c.Sprint = data.Stats[i][3];
                c.Endurance = data.Stats[i][4];
                c.Agility = data.Stats[i][5];
                c.Jump = data.Stats[i][6];
            }
        }

        if (data.CompletedMissions != null)
        {
            Debug.Log("has SavedData");
            if (MissionTracker.instance != null) MissionTracker.instance.SetMissionsCompleted(data.CompletedMissions);
        }
        // Passes through SetScore, so the score is not restored when the scene has no
        // InputController.
        SetScore(data.Score);

        //Load Bone Button Time
        if (data.BoneButtonTimes != null && AccessoryShop.instance) AccessoryShop.SetBoneTimes(data.BoneButtonTimes);

        // Needs an InputController in the scene; there is no null check here.
        InputController.instance.tiltOn = (_controlMethod == (int)CMRewrite.TILT);


        EE_InsideBuildingTrigger.Triggered = data.BonusPoints;
        starter_pointTrigger.Triggered = data.StarterBonusPoints;

        DayNightManager.currentTimeOfDayID = data.TimeOfDay;


        spawnPoint = data.SpawnPoint;
        // The saved remaining times are restored first, because CalculateTimeDifference subtracts
        // the elapsed real time from these effective times.
        if (RefillTracker.instance)
        {
            RefillTracker.instance.SetEffectiveTimes(data.HealthRefillTimer, data.StaminaRefillTimer);
            RefillTracker.instance.CalculateTimeDifference(data.CurrentTime);
        }

        FinishedTutorial = data.FinishedTutorial;
        tutorialHealthLost = data.tutorialHealthLost;
        tutorialStaminaLost = data.tutorialStaminaLost;
        freeBonesCount = data.FreeBonesCount;


    }
    public static void ApplyLoadedSettings()
    {
        ApplyLoadedSettings(currentSave);
    }
    /// <summary>
    /// Restores only the tutorial-finished flag and leaves characters, score and timers untouched.
    /// </summary>
    public static void ApplyLoadedSettings(SaveData data)
    {
        if (data == null) return;

        FinishedTutorial = data.FinishedTutorial;
    }
    #endregion


// PRIVATE
    private static Entity[] _availableCharacters = null;
    private static int _currentCharacterID = 0;
    private static Entity _currentCharacter = null;
    private static int _score = 0;

    /// <summary>
    /// While false, ChangeControlMethod does nothing at all, including keeping both method fields
    /// as they are.
    /// </summary>
    private static bool _canChangeControl = true;
    /// <summary>
    /// Holds a CMRewrite value cast to int; _previousMethod holds the value it had before the last
    /// successful change.
    /// </summary>
    public static int _controlMethod = 0;
    public static int _previousMethod = 0;
    private static CMRewrite _method = CMRewrite.PAD;

    public static bool canSkipLevel = false;

    public static bool canChangeControl
    {
        set { _canChangeControl = value; }
        get { return _canChangeControl; }
    }
    public static void ChangeControlMethod(int method)
    {
        ChangeControlMethod(currentCharacter, method);
    }

    /// <summary>
    /// The mode is recorded as previous and current, then each CMRewrite case sets movement, camera
    /// mode, projection, character visibility and UI. The character's current world angle seeds the
    /// orbit and first-person cameras so they start facing where the character faces. Movement goes
    /// to e, but the camera target is always currentCharacter. An int that matches no case still
    /// updates both method fields.
    /// </summary>
    public static void ChangeControlMethod(Entity e, int method)
    {
        if (_canChangeControl)
        {
            _previousMethod = _controlMethod;
            _controlMethod = method;
            _method = (CMRewrite)_controlMethod;
            var worldAngle = getWorldAngle(e);
            switch (_method)
            {
                case CMRewrite.PAD:
                    e.SetMovement(MovementBase.CreateJoystick());
                    CameraRewrite.instance.SetTarget(currentCharacter.transform);
                    CameraRewrite.instance.SetMovementMode(new FollowCameraMode());
                    CameraRewrite.instance.GetComponent<Camera>().orthographic = false;
                    e.SetRenderers(true);
                    InputController.instance.TogglePadTiltUI(true);
                    break;
                case CMRewrite.TILT:
                    // Physics Movement Type
                    var orbitMode = new OrbitCameraMode(worldAngle);
                    CameraRewrite.instance.SetTarget(currentCharacter.transform);
                    CameraRewrite.instance.SetMovementMode(orbitMode);
                    e.SetMovement(MovementBase.CreateTilt(orbitMode));
                    CameraRewrite.instance.GetComponent<Camera>().orthographic = false;
                    e.SetRenderers(true);
                    InputController.instance.TogglePadTiltUI(false);
                    break;
                // The character stands idle and is hidden. The look camera is told the previous
                // method, and the pad/tilt UI shows only when that previous method was PAD.
                case CMRewrite.LOOK:
                    e.SetMovement(MovementBase.CreateIdle());
                    CameraRewrite.instance.GetComponent<Camera>().orthographic = false;
                    CameraRewrite.instance.SetTarget(currentCharacter.transform);
                    InputController.instance.TogglePadTiltUI(_previousMethod == (int)CMRewrite.PAD);
                    CameraRewrite.instance.SetMovementMode((new FirstPersonCameraMode(worldAngle, false, (CMRewrite)_previousMethod)).SetEntity(currentCharacter));
                    e.SetRenderers(false);
                    break;
                case CMRewrite.FPS:
                    CameraRewrite.instance.SetTarget(currentCharacter.transform);
                    e.SetMovement(MovementBase.CreateFirstPerson());
                    CameraRewrite.instance.GetComponent<Camera>().orthographic = false;
                    InputController.instance.TogglePadTiltUI(true);


                    CameraRewrite.instance.SetMovementMode((new FirstPersonCameraMode(worldAngle, true, CMRewrite.FPS)).SetEntity(currentCharacter));
                    e.SetRenderers(false);
                    break;
                // LOCKED and TOP leave the camera target as it was; TOP is the only mode that
                // switches the camera to orthographic.
                case CMRewrite.LOCKED:
                    e.SetRenderers(false);
                    e.SetMovement(MovementBase.CreateIdle());
                    CameraRewrite.instance.GetComponent<Camera>().orthographic = false;
                    CameraRewrite.instance.SetMovementMode(new LockedCameraMode());
                    break;
                case CMRewrite.TOP:
                    e.SetRenderers(true);
                    CameraRewrite.instance.GetComponent<Camera>().orthographic = true;
                    CameraRewrite.instance.SetMovementMode(new TopdownCameraMode());
                    e.SetMovement(MovementBase.CreateTopStick());
                    break;
            }
        }
    }

    /// <summary>
    /// Turns the entity's forward vector into a world angle through eMath, used as the starting
    /// heading for the camera modes.
    /// </summary>
    private static float getWorldAngle(Entity e)
    {
        return eMath.getWorldAngle(e.transform.forward);
    }

    public static MissionContext currentMission = null;

}
