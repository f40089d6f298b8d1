/*
 * Touch pad that classifies a press and release inside its RectTransform as a tap or a four-way
 * swipe and raises the matching UnityEvent. Pointer down records the start in local coordinates,
 * and pointer up measures the displacement from that start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class scr_SwipeTap : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    private RectTransform padRectTransform;
    private Vector2 startPosition;
    private Vector2 endPosition;
    
    bool lookMode = false;
    bool actMode = false;

    [Header("Actions")]
    public UnityEvent Up;
    public UnityEvent Down;
    public UnityEvent Left;
    public UnityEvent Right;
    public UnityEvent Tap;

    void Awake ()
    {
        padRectTransform = transform as RectTransform;
        startPosition = padRectTransform.localPosition;
    }

    public void OnPointerDown(PointerEventData data)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(padRectTransform, data.position, data.pressEventCamera, out startPosition);
    }

    public void OnPointerUp(PointerEventData data)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(padRectTransform, data.position, data.pressEventCamera, out endPosition);

        endPosition -= startPosition;

        // Vector2.Angle is unsigned, and the sign of the cross product's z restores direction. For
        // example, a displacement of (0,-50) gives 90, which becomes -90, inside the arc passed
        // for Down.
        float angle = Vector2.Angle(Vector2.right, endPosition);
        
        angle *= Vector3.Cross(Vector3.right, new Vector3(endPosition.x, endPosition.y, 0)).z > 0 ? 1 : -1;

        // Length is scaled by half the pad width and clamped to 1. For a pad 400 wide, a movement
        // under 50 units is a tap.
        float wowExtremeCoolerMagnitude = Mathf.Clamp(endPosition.magnitude, 0, padRectTransform.sizeDelta.x / 2) / (padRectTransform.sizeDelta.x / 2);

        if(wowExtremeCoolerMagnitude < 0.25f) { Tap.Invoke(); return; }

        if(eMath.AngleWithinRange(-45, 45, angle)) { Right.Invoke(); }        //90 degree arc >> R
        if(eMath.AngleWithinRange(45, 135, angle)) { Up.Invoke(); }           //90 degree arc >> U
        if(eMath.AngleWithinRange(135, -135, angle)) { Left.Invoke(); }       //90 degree arc >> L
        if(eMath.AngleWithinRange(-135, -45, angle)) { Down.Invoke(); }       //90 degree arc >> D
    }
}
