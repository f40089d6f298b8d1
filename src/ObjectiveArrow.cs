/*
 * Keeps a world-space arrow pointing from the current character toward a target transform, and
 * hides the arrow's renderer while no target is set. The instance is set on Awake or found in the
 * scene on first use.
 */
using UnityEngine;

[Prefab("Arrow", true)]
public class ObjectiveArrow : MonoBehaviour {
    public static ObjectiveArrow _instance;
    public static ObjectiveArrow instance
    {
        get
        {
            if(_instance == null) _instance = FindObjectOfType<ObjectiveArrow>();
            return _instance;
        }
    }
    void Awake()
    {
        // Each new arrow replaces the shared instance on Awake.
        _instance = this;
    }
    public static void SetTarget(Transform target)
    {
         instance.target = target;
    }

    public Transform target;

    public Renderer arrowRenderer;

    void Update()
    {
        if (target != null)
        {
           // The arrow's forward becomes the direction from the current character to the target,
           // whatever the arrow's own position.
           transform.forward = target.position - GMRewrite.currentCharacter.transform.position;
        }
        if (arrowRenderer)
            arrowRenderer.enabled = !(target == null);
    }
}
