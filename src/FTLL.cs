/*
 * Boots a gameplay scene. Awake publishes the character list, styles all UI text, caps the frame
 * rate at 30, sets the camera far clip from the quality level and starts freeroam music. When
 * scene 4 or 5 loads, OnStart loads the save and applies the character, accessories, spawn point,
 * missions, time of day and control method. Scene 5 also starts purchasing and registers per-frame
 * refill and bone updates. Saves happen on quit, focus change and pause, and when the S key is
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;

public class FTLL : MonoBehaviour {

    public Entity[] AvailableCharacters;
    public bool ApplyDropshadows = true;

    /// <summary>
    /// Far clip distances are indexed by the configured quality level, so level 0 gives 350 and
    /// level 3 gives 2000. The four entries cover levels 0 to 3.
    /// </summary>
    private static int[] qualityCameraDepths =
    {
        350,
        650,
        1200,
        2000
    };

	void Awake ()
    {
		GMRewrite.availableCharacters = AvailableCharacters;
        if (ApplyDropshadows)
        {
            SetDropAndOutline();
        }
        Application.targetFrameRate = 30;
        CameraRewrite.instance.GetCamera.farClipPlane = qualityCameraDepths[AudMgr.GetConfigQualityLevel()];
        AudMgr.PlayBGM(AudMgr.instance.FreeroamMusic);
        print("farClipPlane: " + CameraRewrite.instance.GetCamera.farClipPlane);
    }

    void OnLevelWasLoaded(int level)
    {
        print("lwl");
        if (level == 4 || level == 5)
        {
            OnStart(level);
        }
    }

    void OnStart(int level)
    {
        SaveData save = GMRewrite.LoadGame();
        GMRewrite.SetCurrentCharacterID(save.CurrentCharacter);
        GMRewrite.ApplyLoadedProperties(save);

        Entity e = GMRewrite.currentCharacter;


        GMRewrite.ApplyAccessories(e);
        if (SpawnTracker.instance)
        {
            // The spawn point is applied only when a SpawnTracker exists, using the saved spawn
            // id.
            Transform spawn = SpawnTracker.GetSpawnPoint(GMRewrite.spawnPoint);
            e.transform.position = spawn.position;
            e.transform.rotation = spawn.rotation;
        }

        // Any exception from mission activation is caught and ignored, so the rest of setup still
        // runs.
        try
        {
            MissionTracker.instance.ActivateMissionsInOrder();
        }
        catch {

        }
        // The control method switch runs from a coroutine after this frame ends.
        StartCoroutine(MakeSureToSwitchControlMethod());
        // The time of day is reapplied from the stored id, which also resets citizen spawning for
        // every population manager.
        DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByID(DayNightManager.currentTimeOfDayID));

        // A save made on an earlier calendar day resets the free bones count. Only local dates are
        // compared, so 23:59 to 00:01 counts as a new day.
        if (save.CurrentTime.Date != System.DateTime.Now.Date)
        {
            GMRewrite.freeBonesCount = 0;
        }

        if (level == 5)
        {
            if (Purchaser.instance)
            {
                Purchaser.instance.InitializePurchasing();
            }

            if (RefillTracker.instance)
            {
                DEBUG_GlobalUpdate.gAddEvent(RefillTracker.instance.RefillUpdate);
            }

            // This closure, registered with DEBUG_GlobalUpdate, calls Update on every shop bone.
            // When bones is empty, nothing runs.
            DEBUG_GlobalUpdate.gAddEvent(() =>
            {
                if (AccessoryShop.bones.Length > 0)
                {
                    foreach (var bone in AccessoryShop.bones)
                    {
                        bone.Update();
                    }
                }
            });
        }
    }

    IEnumerator MakeSureToSwitchControlMethod()
    {
        yield return new WaitForEndOfFrame();
        Entity e = GMRewrite.currentCharacter;
        GMRewrite.ChangeControlMethod(e, GMRewrite._controlMethod);
    }

    void SetDropAndOutline()
    {
        Text[] txts = FindObjectsOfType<Text>();
        foreach (Text t in txts)
        {
            t.color = Color.white;
            // Shadow and Outline are added only when missing, so running this again on the same
            // texts does not stack effects.
            if (!t.gameObject.GetComponent<Shadow>())
            {
                Shadow s = t.gameObject.AddComponent<Shadow>();
                s.effectDistance = new Vector2(2, -2);
            }
            if (!t.gameObject.GetComponent<Outline>())
            {
                t.gameObject.AddComponent<Outline>();
            }
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
        {
            GMRewrite.SaveGame();
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            GMRewrite.LoadGame();
        }
    }

    void OnApplicationQuit()
    {
        GMRewrite.SaveGame();
    }

    void OnApplicationFocus(bool focused)
    {
        // On regaining focus, the refill tracker is given the current save's time to work out
        // elapsed time. Saving and a forced garbage collection happen on both gaining and losing
        // focus.
        if (focused && RefillTracker.instance != null && GMRewrite.GetCurrentSave() != null)
        {
            RefillTracker.instance.CalculateTimeDifference(GMRewrite.GetCurrentSave().CurrentTime);
       }
        GMRewrite.SaveGame();
        System.GC.Collect();
    }

    void OnApplicationPause(bool paused)
    {
        GMRewrite.SaveGame();
    }
}
