/*
 * Plays game audio through three AudioSources (music, sound effects and UI) held by a single
 * persistent instance, and fades AudioMixer exposed parameters over time with coroutines. Static
 * wrappers forward to the instance, which is found lazily if Awake has not run yet. Quality,
 * rotation and volume levels live in a config object that is loaded from "config.cfg" on first
 * access and saved again after every setter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

//Controls the game's audio and saves/loads config
public class AudMgr : MonoBehaviour
{
	public enum Mixer
	{
		SFX, UI, MUSIC
	}

	/// <summary>
	/// Set by Awake for the first instance, or lazily by the instance getter through
	/// FindObjectOfType.
	/// </summary>
	private static AudMgr _instance;

	[Header("Mixer")]
	public AudioMixer mixer;

	[Header("Sources")]
	public AudioSource BGMSource;
	public AudioSource SFXSource;
	public AudioSource UISource;

	[Header("Clips")]
	public AudioClip buttonOn;
	public AudioClip buttonOff;

	public AudioClip raceBeep;
	public AudioClip raceStart;
	public AudioClip textPopup;

	public AudioClip jump;
	public AudioClip jumpWater;
	public AudioClip jumpAttack;
	public AudioClip landing;

	public AudioClip WalkConcrete;
	public AudioClip WalkGrass;
	public AudioClip WalkWood;
	public AudioClip WalkWater;
	
	public AudioClip getHit;
	public AudioClip whimper;
	public AudioClip sniffing;
	public AudioClip drivebyLarge;

	public AudioClip tireScreech;
	public AudioClip WoodFall;

	public AudioClip Panting;
	public AudioClip MedImpactDebris;

	[Header("Explosions")]
	public AudioClip Barrel;
	public AudioClip Bridge;
	public AudioClip Briefcase;
	public AudioClip Bomb;

	[Header("Music")]
	public AudioClip DragRaceMusic;
	public AudioClip FreeroamMusic;
	public AudioClip GraffitiMusic;
	public AudioClip LegendsShopMusic;
	public AudioClip IntroSong;
	public AudioClip CityMusic;

	public AudioClip RaceMusic;
	public AudioClip RaceEndMusic;

	static config _cfg;

	/// <summary>
	/// Indexed by the Mixer enum value to build exposed parameter names such as "SFXVolume" or
	/// "MusicVolume", so its order must match the enum.
	/// </summary>
	string[] mixerValues = new string[] { "SFX", "UI", "Music" };

	/// <summary>
	/// Shapes a normalized level from 0 to 1 into the fraction of the -80 to 0 range used by the
	/// level volume properties.
	/// </summary>
	public AnimationCurve volumeCurve = AnimationCurve.Linear(0, 0, 1, 1);

	public static AudMgr instance {
		get {
			if (_instance == null)
				_instance = FindObjectOfType<AudMgr>();
			return _instance;
		}
	}

	private void Awake ()
	{
		// The first instance to wake keeps itself and survives scene loads; any later copy
		// destroys its own GameObject.
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad (gameObject);
		} else if (this != _instance) {
			Destroy (gameObject);
		}
	}

	public static AudMgr GetInstance ()
	{
		return instance;
	}

	/// <summary>
	/// With oneShot the clip overlaps whatever is playing and source.clip is left alone; otherwise
	/// the current clip is stopped and replaced.
	/// </summary>
	public void playSound (AudioSource source, AudioClip clip, bool oneShot)
	{
		if (oneShot) {
			source.PlayOneShot (clip);
		} else {
			source.Stop ();
			source.clip = clip;
			source.Play ();
		}
	}

	/// <summary>
	/// Replacing SFXSource.clip and calling Play interrupts any effect already playing on this
	/// source.
	/// </summary>
	public void playSFX (AudioClip clip)
	{
		SFXSource.clip = clip;
		SFXSource.Play ();
	}

	public static void PlaySFX (AudioClip clip)
	{
		instance.playSFX (clip);
	}

	/// <summary>
	/// Time.timeScale is forced to 1 only for the duration of the call and then restored to its
	/// previous value.
	/// </summary>
	public static void PlaySFXIgnoreTimescale (AudioClip clip)
	{
		float time = Time.timeScale;
		Time.timeScale = 1f;
		instance.playSFX (clip);
		Time.timeScale = time;
	}

	public void playUI (AudioClip clip)
	{
		playSound (UISource, clip, true);
	}

	public void playUIIgnoreTimescale (AudioClip clip)
	{
		float time = Time.timeScale;
		Time.timeScale = 1f;
		playUI (clip);
		Time.timeScale = time;
	}

	public static void PlayUI (AudioClip clip)
	{
		instance.playUI (clip);
	}

	public static void PlayUIIgnoreTimescale (AudioClip clip)
	{
		instance.playUIIgnoreTimescale (clip);
	}

	public void playBGM (AudioClip clip)
	{
		BGMSource.Stop ();
		BGMSource.clip = clip;
		BGMSource.Play ();
	}

	public static void PlayBGM (AudioClip clip)
	{
		instance.playBGM (clip);
	}

	public void stopBGM ()
	{
		BGMSource.Stop ();
	}

	public static void StopBGM ()
	{
		instance.stopBGM ();
	}

	public void pauseBGM (bool pause)
	{
		// The source is muted as well as paused, and unpausing also unmutes it.
		BGMSource.mute = pause;
		if (pause)
			BGMSource.Pause ();
		else
			BGMSource.UnPause ();
	}

	public static void PauseBGM (bool pause)
	{
		instance.pauseBGM (pause);
	}

	public void sfxVolume (float value)
	{
		// The value is written to the exposed parameter as given, with no curve applied.
		mixer.SetFloat ("SFXVolume", value);
	}

	public static void SetSFXVolume (float value)
	{
		instance.sfxVolume (value);
	}

	public static void FadeSFXVolume (float volume, float duration)
	{
		instance.fadeSFXVolume (volume, duration);
	}

	public void fadeSFXVolume (float volume, float duration)
	{
		FadeMixerEnumerator (Mixer.SFX, volume, duration);
	}

	public static void FadeMixerVolume (Mixer mixer, float volume, float duration = 1f)
	{
		instance.FadeMixerEnumerator (mixer, volume, duration);
	}

	/// <summary>
	/// Each call starts a new coroutine, and no fade that is already running is stopped first.
	/// </summary>
	public void FadeMixerEnumerator (Mixer mixer, float volume, float duration)
	{
		StartCoroutine (fadeVolumeEnumerator (mixer, volume, duration));
	}

	/// <summary>
	/// Starts from the parameter's current value. For example, going from -80 to 0 over 1 second
	/// writes about -40 at t = 0.5. Lerp clamps once t passes duration. The final write sets the
	/// exact target even when duration is 0 or less and the loop never runs.
	/// </summary>
	IEnumerator fadeVolumeEnumerator (Mixer mixer, float volume, float duration)
	{
		float initial = 0f;
		string parameter = string.Format ("{0}Volume", mixerValues [(int)mixer]);
		this.mixer.GetFloat (parameter, out initial);
		float t = 0;
		while (t < duration) {
			t += Time.deltaTime;
			this.mixer.SetFloat (parameter, Mathf.Lerp (initial, volume, t / duration));
			yield return null;
		}
		yield return null;
		this.mixer.SetFloat (parameter, volume);
	}

	/// <summary>
	/// If loading returns null, a default config is created and saved right away, so later saves
	/// always have an object to write.
	/// </summary>
	static config config {
		get {
			if (_cfg == null)
				_cfg = Serializer.Load<config> ("config.cfg");
			if (_cfg == null) {
				_cfg = new config ();
				Serializer.Save<config> ("config.cfg", _cfg);
			}
			return _cfg;
		}
		set {
			_cfg = value;
		}
	}

	public static int GetConfigQualityLevel ()
	{
		return config.quality;
	}

	/// <summary>
	/// Each setter changes the cached config and then rewrites the whole file.
	/// </summary>
	public static void SetConfigQualityLevel (int i)
	{
		config.quality = i;
		Serializer.Save<config> ("config.cfg", config);
	}

	public static int GetConfigRotation ()
	{
		return config.rotation;
	}

	public static void SetConfigRotation (int i)
	{
		config.rotation = i;
		Serializer.Save<config> ("config.cfg", config);
	}

	public static int GetConfigMusicLevel ()
	{
		return config.musicVolume;
	}

	public static int GetConfigSFXLevel ()
	{
		return config.sfxVolume;
	}

	/// <summary>
	/// Floor of the volume range, the same -80 the level properties start from.
	/// </summary>
	public static float GetMinimumVolume {
		get { return -80; }
	}

	public static float GetMusicLevelVolume {
		// The integer level is halved before the curve is evaluated, so levels 0, 1 and 2 become
		// 0, 0.5 and 1. With the linear curve, level 1 gives -80 + 80 * 0.5 = -40.
		get { return -80 + 80 * instance.volumeCurve.Evaluate (GetConfigMusicLevel () / 2f); }
	}

	public static float GetSFXLevelVolume {
		get { return -80 + 80 * instance.volumeCurve.Evaluate (GetConfigSFXLevel () / 2f); }
	}

	public static void SetConfigMusicLevel (int level)
	{
		config.musicVolume = level;
		Serializer.Save<config> ("config.cfg", config);
	}

	public static void SetConfigSFXLevel (int level)
	{
		config.sfxVolume = level;
		Serializer.Save<config> ("config.cfg", config);
	}
}
