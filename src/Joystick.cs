/*
 * Turns pointer drags on a UI knob into a stick reading. The knob moves within a circle whose
 * radius is half the parent's width. GetPadDirection returns the normalized drag direction in x
 * and y and the drag strength from 0 to 1 in z. Releasing the pointer or disabling the object
 * recentres the knob and zeroes the reading.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler {

    private Vector2 pointerOffset;
    private RectTransform baseRectTransform;
    private RectTransform padRectTransform;
    private Vector2 previousPadPosition;

    // more or less matches the Physical Screen aspect ratio as a fudge for iphone X hack
    private float refResAR = 1.778645825993072f;

    Vector3 _padDirection = Vector3.zero;

    private void Awake()
    {
        baseRectTransform = transform.parent as RectTransform;
        padRectTransform = transform as RectTransform;
        previousPadPosition = padRectTransform.localPosition;
    }

    public void OnPointerDown(PointerEventData data)
    {
        // Records where inside the knob the press landed, so the knob does not jump to centre
        // under the finger.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(padRectTransform, data.position, data.pressEventCamera, out pointerOffset);
    }

    public void OnDrag(PointerEventData data)
    {
        if (padRectTransform == null)
            return;

        Vector2 localPoint;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(baseRectTransform, data.position, data.pressEventCamera, out localPoint))
        {
            var currentEventPoint = localPoint - pointerOffset;
            Vector2 originalClampedPadPosition = Vector2.ClampMagnitude(currentEventPoint - previousPadPosition, (baseRectTransform.sizeDelta.x / 2));

            padRectTransform.localPosition = previousPadPosition + originalClampedPadPosition;
            Vector2 fudgedPadPosition = (currentEventPoint - previousPadPosition) / refResAR;

            // Strength is the clamped distance over the radius. With a 200-wide base the radius is
            // 100, so a 150-unit drag right pins the knob at 100 and gives (1, 0, 1).
            float dist = Mathf.Clamp(originalClampedPadPosition.magnitude, 0, (baseRectTransform.sizeDelta.x / 2)) / (baseRectTransform.sizeDelta.x / 2);
            fudgedPadPosition.Normalize();

            _padDirection.Set(fudgedPadPosition.x, fudgedPadPosition.y, dist);
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        padRectTransform.localPosition = previousPadPosition;
        _padDirection.Set(0, 0, 0);
    }

    public Vector3 GetPadDirection ()
    {
        return _padDirection;
    }

    private void OnDisable ()
    {
        padRectTransform.localPosition = previousPadPosition;
        _padDirection.Set(0, 0, 0);
    }
}
