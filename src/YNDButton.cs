/*
 * Image-based UI button that turns pointer down and up events into per-frame Down, Held and Up
 * flags. Update recomputes the flags from the current and previous pressed values.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image), typeof(RectTransform), typeof(CanvasRenderer))]
public class YNDButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    private GameObject _text;

    public Image image { get { return GetComponent<Image>(); } }
    /// <summary>
    /// The first access creates a child Text object, and later accesses reuse it.
    /// </summary>
    public Text text { get { if (_text == null) {
                _text = new GameObject("Text", typeof(Text));
                _text.transform.SetParent(transform, false);
            }
            return _text.GetComponent<Text>(); } }
    public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

    public void OnPointerDown(PointerEventData data) {
        pressed = true;
        data.Use();
    }

    public void OnPointerUp(PointerEventData data) {
        pressed = false;
        data.Use();
    }

    bool pressed = false;
    bool previous = false;
    bool down = false;
    bool held = false;
    bool up = false;

    /// <summary>
    /// The flags reset every frame. A press first seen in one Update sets down, the following
    /// Updates set held, and the first Update after release sets up.
    /// </summary>
    void Update() {
        down = false;
        held = false;
        up = false;

        if (pressed && !previous) {         //pressin' it for the first time
            down = true;
        } if (pressed && previous) {        //pressin' it's still the case
            held = true;
        } if (previous && !pressed) {
            up = true;
        }

        previous = pressed;
    }

    public bool Down() {
        return down;
    }

    public bool Held() {
        return held;
    }

    public bool Up() {
        return up;
    }
}
