/*
 * Fades a UI Image on the same object toward or away from a given color over time. Progress is
 * reported through the static status field, which goes from STARTFADE to FADING each frame and
 * then to ENDFADE before the optional callback runs.
 */
using UnityEngine;
using System.Collections;

public class Fader : MonoBehaviour {
	public static FaderStatus status;
	
	public static Fader _instance = null;
	public static Fader instance { get { 
		if(_instance == null) { 
			_instance = FindObjectOfType<Fader>(); 
		}
		return _instance;
	}
		set {
			_instance = value;
		}
	}

	public static bool fading { get; set; }

	UnityEngine.UI.Image image;

	void Awake() {
		if(instance == null)
			instance = this;
		if(GetComponent<UnityEngine.UI.Image>())
			image = GetComponent<UnityEngine.UI.Image>();
	}

	public enum FaderStatus {
		NONE,
		STARTFADE,
		FADING,
		ENDFADE
	}

	public Coroutine Fade(Color color = default(Color), float duration = 1f, bool fadeIn = false, System.Action act = null) {
		status = FaderStatus.STARTFADE;
		return StartCoroutine(_fade(color, duration, fadeIn, act));
	}

	public void Wait(float duration, System.Action act) {
		StartCoroutine(_wait(duration, act));
	}

	/// <summary>
	/// act must not be null; it runs after duration seconds of scaled game time.
	/// </summary>
	IEnumerator _wait(float duration, System.Action act) {
		yield return new WaitForSeconds(duration);
		act();
	}

	IEnumerator _fade(Color color, float duration, bool fadeIn, System.Action act) {
		float alpha = fadeIn ? 1 : 0;
		Color newColor = color;
		// t grows by deltaTime/duration, so a 2 s fade at 0.02 s per frame takes about 100 frames;
		// the exact final alpha is set after the loop because t stops short of 1.
		for(float t = 0; t < 1f; t += Time.deltaTime/duration) {
			newColor.a = Mathf.Lerp(alpha, fadeIn ? 0 : 1, t);
			status = FaderStatus.FADING;
			Color col = newColor;
			image.color = col;
			yield return (col);
		}
		status = FaderStatus.ENDFADE;
		newColor.a = fadeIn ? 0 : 1;
		image.color = newColor;
		if(act != null)
			act();
	}
}
