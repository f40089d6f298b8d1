/*
 * Grid cell that spawns a copy of its level prefab when entered, parented under a shared container
 * if one is set, and destroys that copy when left.
 */
using UnityEngine;
using Dravavex.Grids;

[System.Serializable]
public class LoadLevelCell : AbstractCell
{
    [SerializeField]
    public GameObject LevelPrefab;
    [SerializeField]
    private GameObject StoredGameObject;

    public GameObject SGOContainer;

    public override void OnCellEnter()
    {
        SpawnLevel();
    }

    public override void OnCellExit()
    {
        DestroyLevel();
    }
    public void SpawnLevel()
    {
        if(LevelPrefab)
        {
            StoredGameObject = GameObject.Instantiate(LevelPrefab);
            if(SGOContainer)
            {
                StoredGameObject.transform.SetParent(SGOContainer.transform);
            }

        }
    }

    public void DestroyLevel()
    {
        if (StoredGameObject)
        {
            // Clearing the reference makes a second exit without a new spawn do nothing.
            GameObject.Destroy(StoredGameObject);
            StoredGameObject = null;
        }
    }
    public void ClearContainer()
    {
        // Destroy is deferred to the end of the frame, so removing children inside this loop does
        // not disturb the iteration.
        foreach(Transform t in SGOContainer.transform)
        {
            GameObject.Destroy(t.gameObject);
        }
    }

    public void SetParentContainer(GameObject obj)
    {
        SGOContainer = obj;
    }

}
