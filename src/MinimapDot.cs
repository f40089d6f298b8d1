/*
 * Swaps a minimap dot's material once it is marked finished.
 */
using UnityEngine;

public class MinimapDot : MonoBehaviour {

    private Renderer ren;
    private new Renderer renderer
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

    public Material finishedMaterial;

    public bool finished;

    private void Awake()
    {
        renderer = GetComponent<Renderer>();
    }

    public void SetFinished ()
    {
        finished = true;
        // Assigning sharedMaterial avoids creating a per-renderer material copy.
        renderer.sharedMaterial = finishedMaterial;
    }
}
