/*
 * Rebuilds the grid's cells and fills each with the scene's matching renderers, then can toggle or
 * deduplicate them across all cells. FindRenderersInScene scans every GameObject once and hands
 * the same array to each cell. A non-empty Tags string such as "Wall, Floor" selects the tag
 * filter, otherwise the Layers mask is used. A renderer overlapping two cells is stored in both
 * until RemoveDuplicates runs.
 */
using UnityEngine;
using System.Collections.Generic;
using Dravavex.Grids;
[System.Serializable]
public class OcclusionGrid : AbstractGrid<OcclusionCell>
{
    public string Tags;
    public LayerMask Layers;

    public List<OcclusionCell> cellsWithDupes = new List<OcclusionCell>();

    public override void SetOnCellEntered(OcclusionCell cell)
    {
        base.SetOnCellEntered(cell);
    }

    public override void SetOnCellExited(OcclusionCell cell)
    {
        base.SetOnCellExited(cell);
    }






    public void FindRenderersInScene()
    {
        // Cells are regenerated first so each has a fresh collider to test against.
        GenerateCells();
        GameObject[] ToToggle = GameObject.FindObjectsOfType<GameObject>();
        string[] separate = null;
        if(Tags!=null && Tags!=string.Empty)
        {
           separate = Extensions.SplitString(Tags);
        }
        if (separate != null && separate.Length > 0)
        {
            Debug.Log("Tags");
            foreach (var v in BoxDict2)
            {
                v.Value.FindRenderersInCell(ToToggle, separate);
            }
        }
        else
        {
            Debug.Log("Layers");

            foreach (var v in BoxDict2)
            {
                v.Value.FindRenderersInCellByLayer(ToToggle, Layers);
            }
        }
    }
    public void SetRenderers(bool b)
    {
        foreach (var v in BoxDict2)
        {
            v.Value.SetRenderers(b);
        }
    }
    public void SetGameObjects(bool b)
    {
        foreach (var v in BoxDict2)
        {
            v.Value.SetGameObjects(b);
        }
    }

    /// <summary>
    /// Going through the cells in list order, every renderer a cell holds is removed from all other
    /// cells, so a renderer shared by cells 0 and 3 stays only in cell 0.
    /// </summary>
    public void RemoveDuplicates()
    {
        if(BoxDict2 == null)
        {
            return;
        }
        foreach (var v in BoxDict2)
        {
            OcclusionCell c1 =  null;
            c1 = v.Value;
            

            foreach (var c2 in BoxDict2)
            {
                if(c1 == c2.Value)
                {
                    continue;
                }
                var List1 = c1.storedRenderers;
                var List2 = c2.Value.storedRenderers;

                //Get all where list1 has the same as list2
                var list3 = List1.FindAll(x => c2.Value.storedRenderers.Contains(x));

                if (list3.Count > 0)
                {
                    foreach (var v1 in list3)
                    {
                        c2.Value.storedRenderers.Remove(v1);
                    }
                }
            }

        }
    }
}
