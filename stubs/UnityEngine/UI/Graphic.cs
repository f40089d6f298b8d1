// Stand-in for the Unity engine's UI: Graphic, Image, Selectable and Button hold their state;
// nothing is drawn.
using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        /// <summary>The alpha that cross-fades set (the canvas renderer's alpha in the engine).</summary>
        public float canvasAlpha { get; private set; } = 1f;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (duration <= 0 || !gameObject.activeInHierarchy) { canvasAlpha = alpha; return; }
            StartCoroutine(Tween(canvasAlpha, alpha, duration, ignoreTimeScale));
        }
        IEnumerator Tween(float from, float to, float duration, bool unscaled)
        {
            for (float t = 0; t < duration; t += unscaled ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                canvasAlpha = Mathf.Lerp(from, to, t / duration);
                yield return null;
            }
            canvasAlpha = to;
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        float fill = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        /// <summary>Kept within 0..1.</summary>
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    /// <summary>
    /// Unlike Unity's Button, this stub handles no pointer click or submit and never checks
    /// interactable, so onClick runs only when it is invoked directly.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
