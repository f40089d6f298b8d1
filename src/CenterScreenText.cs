/*
 * Shows short messages in the Text on the same object for a set time. It also runs a race
 * countdown of 3, 2, 1 and START, one second each with a sound, then invokes an optional callback.
 * The static showing flag is true while a message is up.
 */
using UnityEngine;
using System.Collections;

public class CenterScreenText : MonoBehaviour {
	public static CenterScreenText instance;

	UnityEngine.UI.Text centerScreen;
	public static bool showing;

	void Awake() {
		if(instance == null)
			instance = this;
		if(GetComponent<UnityEngine.UI.Text>())
			centerScreen = GetComponent<UnityEngine.UI.Text>();
	}

	public void Countdown() {
		StartCoroutine(_countdown(null));
	}

	public void Countdown(System.Action act) {
		StartCoroutine(_countdown(act));
	}

	IEnumerator _countdown(System.Action act) {
		for(int i = 3; i >= 0; i--) {
			if(i == 0) {
				AudMgr.PlaySFX(AudMgr.instance.raceStart);
				yield return StartCoroutine(_setText("START", 1f));
			}
			else {
				AudMgr.PlaySFX(AudMgr.instance.raceBeep);
				yield return StartCoroutine(_setText(i + "", 1f));
			}
		}
		// A null action throws inside act() and only logs a warning, which is how the
		// parameterless Countdown ends.
		try {
			act();
		}
		catch(System.NullReferenceException e) {
			Debug.LogWarning("Action is Null: \n" + e.Message);
		}
	}

	public void SetText(string text, float duration) {
		StartCoroutine(_setText(text, duration));
	}

	public void SetText(string text) {
		StartCoroutine(_setText(text, 1f));
	}

	IEnumerator _setText(string text, float duration) {
		centerScreen.text = text;
		showing = true;
		yield return new WaitForSeconds(duration);
		showing = false;
		centerScreen.text = null;
	}
}
