/*
 * Wraps a UI note's Image and RectTransform, which are fetched on first use and cached, and lets
 * callers set its sprite, colour and placement.
 */
using UnityEngine;
using UnityEngine.UI;

public class GHUI_Note : MonoBehaviour
{
    Image _image;
    #region IMAGE
    public Image image {
        get{
            if (_image == null) {
                _image = GetComponent<Image>();
            }
            return _image;
        }
    }
    #endregion
    RectTransform _rt;
    #region RECT
    public RectTransform rt {
        get{
            if (_rt == null) {
                _rt = GetComponent<RectTransform>();
            }
            return _rt;
        }
    }
    #endregion


    #region SETTERS
    /// <summary>
    /// Passing false keeps local values, so the position is read in the new parent's space.
    /// </summary>
    public void SetPosition (Transform parent, Vector2 position) {
        rt.SetParent(parent, false);
        rt.localPosition = position;
    }

    public void SetImage (Sprite s) {
        image.sprite = s;
    }

    public void SetImageColor (Color c) {
        image.color = c;
    }
    #endregion
}
