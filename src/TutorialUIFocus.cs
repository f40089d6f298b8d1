/*
 * Moves and sizes a vignette over a set of focus points and fades its CanvasGroup between zero and
 * half opacity; Display moves to a point, waits for the fade and then calls the given action. A
 * static instance is found lazily or set in Awake, and Update offers keys to cycle points and
 * toggle the fade.
 */
using UnityEngine;
using System.Collections;

public class TutorialUIFocus : MonoBehaviour {
	private static TutorialUIFocus tuif;
	
	public CanvasGroup canvasGroup;
	
	public RectTransform focusVignette;
	public RectTransform[] focusPoints;
	
	int focusIndex;
	bool toggled;

	public static TutorialUIFocus instance
	{
		get
		{
			if(tuif == null)
			{
				tuif = FindObjectOfType<TutorialUIFocus>();
			}
			return tuif;
		}
		set
		{
			tuif = value;
		}
	}

	void Awake()
	{
		if(tuif == null)
		{
			tuif = this;
		}
	}

    public void Display(int focus, float rate, FadeMode fademode, UnityEngine.Events.UnityAction act)
    {
        StartCoroutine(displayFocus(focus, rate, fademode, act));
    }

    IEnumerator displayFocus(int focus, float rate, FadeMode fademode, UnityEngine.Events.UnityAction act)
    {
        SetFocus(focus);
        // Waits for the fade coroutine; with NONE it ends at once, so the callback follows without
        // a fade.
        yield return ToggleVignette(1f, fademode);
        act();
    }

    public void SetFocus(int i)
    {
        // An index outside focusPoints throws.
        focusVignette.position = focusPoints[i].position;
    }
	
	public void SetSize(float width, float height)
	{
		SetSize (new Vector2 (width, height));
	}
	
	public void SetSize(Vector2 size)
	{
		focusVignette.sizeDelta = size;
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown (KeyCode.P)) {
			// Post-increment then wrap cycles the points: with 3 points, presses give 0, 1, 2, 0.
			SetFocus (focusIndex++);
			focusIndex %= focusPoints.Length;
		}
		
		if(Input.GetKeyDown (KeyCode.O)) {
			// toggled starts false, so the first O press fades out.
			ToggleVignette(1f, toggled ? FadeMode.FADEIN : FadeMode.FADEOUT);
			toggled ^= true;
		}
	}
	
	public enum FadeMode { FADEIN, FADEOUT, NONE};
	
	public Coroutine ToggleVignette(float rate, FadeMode fademode)
	{
		return StartCoroutine (showVignette (rate, fademode));
	}
	
	IEnumerator showVignette(float rate, FadeMode fademode)
	{
        if (fademode == FadeMode.NONE)
        {
            yield break;
        }
		// progress gains deltaTime times rate each frame, so rate 1 gives a fade of about one
		// second.
		float progress = 0f;
		while(progress < 1f)
		{
			progress += Time.deltaTime * rate;
			if(fademode == FadeMode.FADEOUT)
			{
				// Alpha spans only 0 to 0.5: fade-in ends at 0.5, fade-out at 0.
				canvasGroup.alpha = (1f - progress) / 2f;
			}
			else
			{
				canvasGroup.alpha = progress / 2f;
			}
			yield return null;
		}
		
		// The loop's last step can overshoot 1, so alpha is pinned here to exactly 0 or 0.5.
		progress = 1f;
		
		if(fademode == FadeMode.FADEOUT)
		{
			canvasGroup.alpha = (1f - progress) / 2f;
		}
		else
		{
			canvasGroup.alpha = progress / 2f;
		}
	}
}
