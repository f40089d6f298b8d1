/*
 * Sound player kept across scene loads as a single instance: the first to Awake keeps itself and
 * later copies destroy their GameObject. playSound plays clips as one-shots on the AudioSource.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class scr_AudioManager : MonoBehaviour {
	private static scr_AudioManager _instance;
	public AudioClip buttonOn;
	public AudioClip buttonOff;
	public AudioClip raceBeep;
	public AudioClip raceStart;
	public AudioClip textPopup;
	public static scr_AudioManager instance{
		get{
			if(_instance == null){
				// Scene search for use before any Awake; the found object is then kept across
				// loads too.
				_instance = FindObjectOfType<scr_AudioManager>();
				
				DontDestroyOnLoad(_instance.gameObject);
			}
			 return _instance;
		}
	}
	
	void Awake(){
		
		//if the singleton hasn't been initialized yet
		if(_instance == null){
			_instance = this;
			DontDestroyOnLoad(this);
		}
		else{
			if(this != _instance)
				Destroy(gameObject);
		}
	}
	// Update is called once per frame
	void Update () {
	
	}

	public static scr_AudioManager GetInstance(){
		return instance;
	}

	public void playSound(AudioClip clip){
		gameObject.GetComponent<AudioSource>().PlayOneShot(clip);
	}
	
}
