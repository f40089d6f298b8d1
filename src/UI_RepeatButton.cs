/*
 * Turns pointer down, up and exit into frame-counted events: down, hold (once, and every frame
 * after), hold end, up, click and double click. The pointer handlers only set pressed[0]. Update
 * compares that with last frame's value in pressed[1] and counts frames while either is set, so
 * every event fires from Update. Timings assume 60 frames per second: seconds times 60, floored,
 * gives the frame threshold.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UI_RepeatButton : MonoBehaviour,
	IPointerDownHandler,
	IPointerUpHandler,
	IPointerExitHandler
{
	[System.Serializable]
	public class ButtonEvent : UnityEvent { }

	[SerializeField]
	public ButtonEvent m_OnDown = new ButtonEvent();
	[SerializeField]
	public ButtonEvent m_OnHoldRunOnce = new ButtonEvent();
	[SerializeField]
	public ButtonEvent m_OnHoldRunAlways = new ButtonEvent();
	[SerializeField]
	public ButtonEvent m_OnHoldEnd = new ButtonEvent();
	[SerializeField]
	public ButtonEvent m_OnUp = new ButtonEvent();
	[SerializeField]
	public ButtonEvent m_OnClick = new ButtonEvent();
	[SerializeField]
	public ButtonEvent m_OnDoubleClick = new ButtonEvent();
	[SerializeField]
	public ButtonEvent m_OnDisable = new ButtonEvent();

	public float m_HoldTimeInSeconds = 0.5f;
	public float m_ClickTimeInSeconds = 0.25f;

	public int m_doubleClickFrames = 25;
	private int m_doubleClick = 0;


	void OnDisable()
	{
		// Clears all flags so a press in progress does not carry over after the component is
		// re-enabled.
		for (int i = 0; i < pressed.Length; i++)
			pressed[i] = false;

		m_OnDisable.Invoke();
	}

	/// <summary>
	/// pressed[0] is the live pointer state, and pressed[1] is its value at the previous Update.
	/// pressed[2] records that the hold-once event fired and the hold-end event is still due.
	/// </summary>
	private bool[] pressed = new bool[3];

	public void OnPointerDown(PointerEventData eventData)
	{
		pressed[0] = true;

		eventData.Use();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		pressed[0] = false;

		eventData.Use();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		pressed[0] = false;

		eventData.Use();
	}

	private int frameCount;

	private void Update()
	{
		if (m_doubleClick > 0) m_doubleClick--;

		if (pressed[0] || pressed[1])
		{
			if (pressed[0] && frameCount == 0)
			{
				m_OnDown.Invoke();
			}

			if (pressed[0] && pressed[1])
			{
				// With the default 0.5 s the threshold is frame 30. OnHoldRunOnce fires on that
				// frame, and OnHoldRunAlways fires on it and on every later held frame.
				if (frameCount == Mathf.Floor(m_HoldTimeInSeconds * 60))
				{
					m_OnHoldRunOnce.Invoke();
					pressed[2] = true;
				}

				if (frameCount >= Mathf.Floor(m_HoldTimeInSeconds * 60))
				{
					m_OnHoldRunAlways.Invoke();
				}
			}

			if (!pressed[0] && pressed[1])
			{
				if (pressed[2])
				{
					m_OnHoldEnd.Invoke();
					pressed[2] = false;
				}
				// A release counts as a click only if it comes within floor(0.25*60) = 15 frames
				// of the press. A second click while m_doubleClick is still counting down also
				// fires OnDoubleClick.
				if (frameCount < Mathf.Floor(m_ClickTimeInSeconds * 60))
				{
					m_OnClick.Invoke();

					if (m_doubleClick > 0)
					{
						// Double Click
						m_OnDoubleClick.Invoke();
						m_doubleClick = 0;
					}
					else
					{
						m_doubleClick = m_doubleClickFrames;
					}
				}

				m_OnUp.Invoke();
			}

			frameCount++;
		}
		else
		{
			// Reached only on the frame after release, so frameCount is still valid while the
			// release frame is handled above.
			frameCount = 0;
		}

		pressed[1] = pressed[0];
	}
}
