/*
 * A progress-bar marker that shows a label and moves under a given parent at an anchored offset,
 * keeping its local layout values rather than its world position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GuitarHero {
    public class GH_UI_Tick : MonoBehaviour {
        public Text text;
        private RectTransform _rt;
        public RectTransform rt { get { if (_rt == null) { _rt = GetComponent<RectTransform>(); } return _rt; } }

        public void SetPosition(Transform parent, Vector2 position) {
            rt.SetParent(parent, false);
            rt.anchoredPosition = position;
        }

        public void SetText(string s) {
            text.text = s;
        }
    }
}
