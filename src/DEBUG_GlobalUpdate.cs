/*
 * A scene-wide per-frame callback hub. Other code registers UnityAction listeners through the
 * static gAddEvent, which finds the scene's DEBUG_GlobalUpdate through the lazy instance property.
 * Update then invokes every registered listener once per frame.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;


public class DEBUG_GlobalUpdate : MonoBehaviour
{
    /// <summary>
    /// Found with FindObjectOfType on first access and then cached. If the scene has no such
    /// component it stays null, and gAddEvent then throws a NullReferenceException.
    /// </summary>
    public static DEBUG_GlobalUpdate instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DEBUG_GlobalUpdate>();
            }

            return _instance;
        }
        private set
        {
            _instance = value;
        }
    }

    private static DEBUG_GlobalUpdate _instance;

    private UnityEvent events = new UnityEvent();

    public ComicLine[] healthLostDialogue, staminaLostDialogue;

    public void lAddEvent(UnityAction call)
    {
        if (events != null)
        {
            events.AddListener(call);
        }
    }

    public static void gAddEvent(UnityAction call)
    {
        instance.lAddEvent(call);
    }

	void Update ()
    {
        if(events != null)
        {
            events.Invoke();
        }
	}
}
