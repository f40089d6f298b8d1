/*
 * Tracks pointer state for a UI button and reports presses and releases through UnityEvents.
 * Pointer callbacks set paired flags (down/up, enter/exit), and a press also raises the strum flag
 * for one frame. LateUpdate clears strum and copies down and up into prevDown and prevUp. Another
 * script can compare the current and previous values in its Update to spot the frame a press or
 * release happened.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class GHUI_Button : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool strum;
    
    Image _image;

    public UnityEvent OnDown = new UnityEvent();
    public UnityEvent OnUp = new UnityEvent();
    #region Down
    bool _down;
    public bool prevDown;
    /// <summary>
    /// Writing through this setter always leaves up as its opposite, and the up setter does the
    /// reverse.
    /// </summary>
    public bool down
    {
        get
        {
            return _down;
        }
        set
        {
            _down = value;
            _up = !value;
            
        }
    }
    #endregion
    #region Up
    bool _up;
    public bool prevUp;
    public bool up
    {
        get
        {
            return _up;
        }
        set
        {
            _up = value;
            _down = !value;
        }
    }
    #endregion
    #region Enter
    
    bool _enter;
    public bool enter
    {
        get
        {
            return _enter;
        }
        set
        {
            _enter = value;
            _exit = !value;
        }
    }

    bool _exit;
    public bool exit
    {
        get
        {
            return _exit;
        }
        set
        {
            _exit = value;
            _enter = !value;
        }
    }
    #endregion

    #region IPointers
    public void OnPointerDown(PointerEventData eventData)
    {
        down = true;
        // strum stays true only until this frame's LateUpdate clears it.
        strum = true;
        OnDown.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        up = true;
        OnUp.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        enter = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        exit = true;
    }
    #endregion

    public Image image {
        get{
            if (_image == null) {
                _image = GetComponent<Image>();
            }
            return _image;
        }
        set {
            _image = value;
        }
    }

    /// <summary>
    /// Any index outside the manager's lane colour array paints the image white instead. With five
    /// colours, both -1 and 5 give white.
    /// </summary>
    public void SetColor(int i)
    {
        if (i < 0 || i >= GHUI_Manager.instance.noteColorsByLane.Length)
        {
            image.color = Color.white;
            return;
        }
        image.color = GHUI_Manager._instance.noteColorsByLane[i];
    }
    
    public void SetColor(Color c)
    {
        image.color = c;
    }
    
    void LateUpdate()
    {
        if (strum)
        {
            strum = false;
        }
        
        prevDown = down;
        prevUp = up;
    }
}
