// Stand-in for the Unity engine's UI: the components hold what the scripts set; nothing is drawn.
// A RectTransform keeps its anchors at the middle of its parent, so its size is its sizeDelta.
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The rect in local space, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 s = sizeDelta;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        /// <summary>The pivot's place relative to the anchor point (the middle of the parent's rect).</summary>
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorPoint();
            set { Vector2 p = AnchorPoint() + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
        }

        Vector2 AnchorPoint()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            return new Vector2(r.x + r.width * 0.5f, r.y + r.height * 0.5f);
        }

        /// <summary>The RectTransform that takes the place of a GameObject's plain Transform, as the
        /// engine swaps them when a UI component is added: same place, parent and children.</summary>
        internal static RectTransform Replacing(Transform old)
        {
            var rt = new RectTransform { gameObject = old.gameObject, name = old.name };
            rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
            Transform p = old.parent;
            int index = old.GetSiblingIndex();
            old.SetParentRaw(null);
            rt.SetParentRaw(p);
            rt.SetSiblingIndex(index);
            foreach (Transform c in old.children.ToList()) c.SetParentRaw(rt);
            return rt;
        }

        /// <summary>Copies the rect settings of an instantiated original.</summary>
        internal void CopyRect(RectTransform source) { sizeDelta = source.sizeDelta; pivot = source.pivot; }
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point on the rect's plane in the rect's local space. The canvas is a
        /// screen-space overlay (the camera is passed through): screen and world x, y agree.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 normal = rect.rotation * Vector3.back;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0), dir = Vector3.forward;
            float denom = Vector3.Dot(dir, normal);
            if (Math.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            localPoint = rect.InverseTransformPoint(origin + dir * t);
            return true;
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public class CanvasRenderer : Component { }
    public class Font : Object { }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class Slider : Selectable
    {
        float current;
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        /// <summary>Kept within minValue..maxValue.</summary>
        public float value { get => Mathf.Clamp(current, minValue, maxValue); set => current = Mathf.Clamp(value, minValue, maxValue); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
        public Vector2 velocity { get; set; }
    }
}
