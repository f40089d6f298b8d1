/*
 * Holds a shop panel's title text, content container and Animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ShopPanel : MonoBehaviour {
    public Text title;

    public RectTransform container;

    public Animator anim {
        get {
            return GetComponent<Animator>();
        }
    }
}
