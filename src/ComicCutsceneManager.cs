/*
 * Plays comic cutscenes through a ComicManager while hiding gameplay objects and fading music and
 * SFX down. ToggleActivity(true) enables DisableThese and disables EnableThese, and false does the
 * reverse. The scene, skippable flag and callback from the last PlayComic stay in static fields.
 * Replay uses them to run the same comic again, and CloseComic restores volumes and gameplay
 * objects, then invokes the callback.
 */
using UnityEngine;

public class ComicCutsceneManager : MonoBehaviour {

    static ComicCutsceneManager ccm;
    public ComicManager comicMan;
    public GameObject[] DisableThese;
	public GameObject[] EnableThese;

	static int sceneReplay;
	static bool skippableReplay;
	static System.Action storedAction;

    public static ComicCutsceneManager instance
    {
        get
        {
            if (ccm == null)
            {
                ccm = FindObjectOfType<ComicCutsceneManager>();
            }
            return ccm;
        }
        set
        {
            ccm = value;
        }
    }

    void Awake()
    {
        if (ccm == null)
        {
            ccm = this;
        }
		ToggleActivity(true);
	}

	/// <summary>
	/// Reads ccm directly rather than the lazy instance, so it depends on Awake having set ccm.
	/// </summary>
	public static void ToggleActivity(bool on)
	{
		for (int i = 0; i < ccm.DisableThese.Length; i++)
		{
			ccm.DisableThese[i].SetActive(on);
		}

		for (int i = 0; i < ccm.EnableThese.Length; i++)
		{
			ccm.EnableThese[i].SetActive(!on);
		}
	}

    public static void PlayComic(int scene, System.Action act)
    {
		PlayComic(scene, act, false);
    }

	public static void PlayComic(int scene, System.Action act, bool skippable)
	{
		instance.playComic(scene, act, skippable);
	}

    public void playComic(int scene, System.Action act, bool skippable)
    {
		ToggleActivity(false);
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
		AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, AudMgr.GetMinimumVolume, 1);
        ccm.comicMan.ChangePanel(scene);
        ccm.comicMan.StartComic();
        ccm.comicMan.nav.SetAllActive(true, true);
		sceneReplay = scene;
		skippableReplay = skippable;
		storedAction = act;
    }

    public void Replay()
    {
        playComic(sceneReplay, storedAction, skippableReplay);
    }

    public void CloseComic()
    {
        ccm.comicMan.activeAudioQueue.StopAudio();
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 1);
		AudMgr.FadeMixerVolume(AudMgr.Mixer.SFX, AudMgr.GetSFXLevelVolume, 1);
        ToggleActivity(true);
        // storedAction is not cleared here, so a second CloseComic without a new PlayComic runs
        // the same callback again.
        if (storedAction != null)
        {
            storedAction();
        }
    }

}
