/*
 * Turns one pointer press and release on this UI rect into either a tap or a directional swipe
 * event. Both points are converted to the rect's local space. A short movement counts as a tap;
 * otherwise the movement's angle from the +x axis picks Right, Up, Left or Down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class RunnerSwipe : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent Tap;
    public UnityEvent Up;
    public UnityEvent Down;
    public UnityEvent Left;
    public UnityEvent Right;

    private RectTransform _rt;
    private RectTransform rectTransform
    {
        get
        {
            if (_rt == null)
            {
                _rt = (RectTransform)transform;
            }
            return _rt;
        }
    }

    private Vector2 downPosition;

    public void OnPointerDown(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out downPosition);
    }

    private Vector2 upPosition;

    public void OnPointerUp(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out upPosition);
        Vector2 swipe = (upPosition - downPosition);
        float maxSize = Mathf.Max(rectTransform.rect.size.x, rectTransform.rect.size.y);
        // The swipe length is clamped to half the rect's larger side and scaled to 0..1. On an 800
        // by 400 rect, a 30-unit drag gives 0.075 and counts as a tap, while 40 gives 0.1 and
        // counts as a swipe.
        float inputMagnitude = Mathf.Clamp(swipe.magnitude, 0, maxSize / 2) / (maxSize / 2);
        if (inputMagnitude < 0.1f)
        {
            Tap.Invoke();
        }
        else
        {
            float angle = RunnerUtils.AngleFromVector2(swipe.normalized);
            // The ranges share their endpoints and both ends count, so a swipe at exactly 45°
            // fires Right and Up; Left's range wraps through 180°.
            if (RunnerUtils.AngleWithinRange(-45, 45, angle)) { Right.Invoke(); }
            if (RunnerUtils.AngleWithinRange(45, 135, angle)) { Up.Invoke(); }
            if (RunnerUtils.AngleWithinRange(135, -135, angle)) { Left.Invoke(); }
            if (RunnerUtils.AngleWithinRange(-135, -45, angle)) { Down.Invoke(); }
        }
    }

    public void LogMessage(string msg)
    {
        Debug.Log(msg);
    }
}
