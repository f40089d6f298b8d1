/*
 * Keeps one splash music player alive across scene loads until a gameplay scene opens, and then
 * destroys it.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SplashMusicLive : MonoBehaviour
{
    static SplashMusicLive _instance;
    public static SplashMusicLive instance
    {
        get
        {
            // The instance is found lazily, so callers such as the menu can reach the player even
            // when Awake has not set it yet.
            if (_instance == null)
            {
                _instance = FindObjectOfType<SplashMusicLive>();
            }

            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    AudioSource _src;
    public AudioSource source
    {
        get
        {
            if( _src == null )
            {
                _src = GetComponent<AudioSource>();
            }
            return _src;
        }
        set
        {
            _src = value;
        }
    }


	// Use this for initialization
	void Awake ()
    {
	    // The first player survives scene loads; a copy created by reopening the scene destroys
	    // itself, so the music isn't doubled.
	    if( _instance == null )
        {
            _instance = this;
            DontDestroyOnLoad(_instance.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
	}

    void Start()
    {
        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0.0f);
    }

    void OnLevelWasLoaded(int i)
    {
        // Compares the loaded scene index with the int values of three LevelState members, so
        // those values must match the build indices of their scenes.
        if ( i == (int)LevelState.FREEROAM || i == (int)LevelState.MINI_RACE || i == (int)LevelState.KING_OF_THE_HILL )
        {
            Destroy(gameObject);
        }
    }
}
