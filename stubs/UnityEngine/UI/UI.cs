// Stand-in for the Unity engine's UI: the components hold what the scripts set; nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform { }
    public class CanvasGroup : Component { }
    public class CanvasRenderer : Component { }
    public class Font : Object { }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public interface ICanvasRaycastFilter { }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic { }
    public class Slider : Selectable { }
    public class ScrollRect : UIBehaviour { }
}
