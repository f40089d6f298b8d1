/*
 * Forwards pointer enter and exit on this UI element to the OnEnter and OnExit actions. Both
 * actions must be assigned from code before the pointer arrives, since Invoke is called on them
 * directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UI_OnEnter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public UnityAction OnEnter;
	public UnityAction OnExit;

	public void OnPointerEnter (PointerEventData data) 
	{
		OnEnter.Invoke();
	}

	public void OnPointerExit (PointerEventData data)
	{
		OnExit.Invoke();
	}
}
