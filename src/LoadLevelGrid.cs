/*
 * Creates a fresh container object each time cells are generated and hands it to every new cell,
 * so all spawned levels gather under it.
 */
using UnityEngine;
using Dravavex.Grids;

public class LoadLevelGrid : AbstractGrid<LoadLevelCell> 
{
    public GameObject container;

    public override void SetOnCellEntered(LoadLevelCell cell)
    {
        base.SetOnCellEntered(cell);
    }

    public override void SetOnCellExited(LoadLevelCell cell)
    {
        base.SetOnCellExited(cell);
    }

    public override void GenerateCells()
    {
        container = new GameObject("LLC Container");
        base.GenerateCells();
        foreach(var v in BoxDict2)
        {
            v.Value.SetParentContainer(container);
        }
    }

}
