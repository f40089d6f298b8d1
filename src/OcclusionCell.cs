/*
 * Collects the renderers whose bounds overlap this cell's collider, filtered by tag or by layer,
 * then turns them on when the cell is entered and off when it is left. Both search methods replace
 * the stored list, and both need Initialize to have run first, because they test against the
 * collider's bounds.
 */
using UnityEngine;
using System.Collections.Generic;
using Dravavex.Grids;


[System.Serializable]
public class OcclusionCell : AbstractCell
{
	public List<Renderer> storedRenderers = new List<Renderer>();
	
    public override void OnCellEnter()
    {
        SetRenderers(true);
    }
    public override void OnCellExit()
    {
        SetRenderers(false);
    }



    public void FindRenderersInCell(GameObject[] all, string[] tags)
    {
        storedRenderers = new List<Renderer>();
        foreach (var go in all)
        {
            // A tag listed twice adds the same renderer twice.
            foreach (var tag in tags)
            {
                if (go.tag.Equals(tag))
                {
                    Renderer rend;
                    if ((rend = go.GetComponent<Renderer>()))
                    {
                        if (GetCollider().bounds.Intersects(rend.bounds))
                        {
                            storedRenderers.Add(rend);
                        }
                    }
                }
            }
        }
    }
    public void FindRenderersInCellByLayer(GameObject[] all, int mask)
    {
        storedRenderers = new List<Renderer>();
        foreach (var go in all)
        {
            Renderer rend;
            if ((rend = go.GetComponent<Renderer>()))
            {
                if (GetCollider().bounds.Intersects(rend.bounds))
                {

                    // Layer 8, for example, gives bit 256, and the renderer is kept only if that
                    // bit is set in the mask.
                    int layerBit = 1 << rend.gameObject.layer;

                    if ((mask & layerBit) > 0)
                    {
                        storedRenderers.Add(rend);
                    }
                }
            }
        }
    }

    public void SetRenderers(bool active)
    {
        // A null list is reported and skipped; an empty list changes nothing.
        if (storedRenderers == null)
        {
            Debug.LogError("Cell Has no Stored Renderer List");
            return;
        }
        if (storedRenderers.Count > 0)
        {
            foreach (Renderer rend in storedRenderers)
            {
                rend.enabled = active;
            }
        }
    }

    public void SetGameObjects(bool active)
    {
        // Unlike SetRenderers, this toggles whole GameObjects, which also switches off their other
        // components and children.
        if (storedRenderers.Count > 0)
        {
            foreach (Renderer rend in storedRenderers)
            {
                rend.gameObject.SetActive(active);
            }
        }
    }

}
