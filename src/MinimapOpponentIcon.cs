/*
 * Tints a single minimap icon through a static accessor that falls back to a scene search when no
 * instance is registered.
 */
using UnityEngine;

public class MinimapOpponentIcon : MonoBehaviour
{
    static MinimapOpponentIcon _t;
    public static MinimapOpponentIcon instance
    {
        get
        {
            if (_t == null)
                _t = FindObjectOfType<MinimapOpponentIcon>();

            return _t;
        }
        set
        {
            _t = value;
        }
    }

    void Awake ()
    {
        if (_t == null)
            _t = this;
    }

    Renderer ren;
    public Renderer renderer
    {
        get
        {
            if (ren == null)
                ren = GetComponent<Renderer>();

            return ren;
        }
        set
        {
            ren = value;
        }
    }

    public Color Opponent = Color.red;
    public Color Friendly = Color.green;
    
    public static void SetIconColor (Color color)
    {
        // Writing through renderer.material gives this renderer its own material instance. Both
        // the colour and emission properties are set, so the icon shows the chosen colour.
        instance.renderer.material.SetColor("_Color", color);
        instance.renderer.material.SetColor("_Emission", color);
    }
}
