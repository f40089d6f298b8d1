using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fixed set of inactive instances: GetNext hands them out and Return takes them back; it never
/// grows on its own.
/// </summary>
public class ObjectPool
{
    private List<GameObject> pool;

    // Create a pool from prefab
    public ObjectPool(int size, GameObject prefab)
    {
        // A null prefab leaves pool null, so every other method would then throw.
        if (prefab == null) return;

        pool = new List<GameObject>();

        for (int i = 0; i < size; i++)
        {
            GameObject instance = GameObject.Instantiate<GameObject>(prefab);
            instance.SetActive(false);
            pool.Add(instance);
        }
    }

    /// <summary>
    /// Only direct children get the container's layer, not the items themselves or deeper
    /// descendants.
    /// </summary>
    public ObjectPool SetContainer(GameObject container)
    {
        foreach (var item in pool)
        {
            item.transform.SetParent(container.transform);
            foreach (Transform t in item.transform)
            {
                t.gameObject.layer = container.layer;
            }
        }
        return this;
    }

    // Wrapper to get the pool as a list
    public List<GameObject> GetList()
    {
        return pool;
    }
    // Sort of iterator to remove the first item in the pool
    public GameObject GetNext()
    {
        // Returns null once the pool is empty instead of creating more.
        if (pool.Count > 0)
        {
            GameObject go = pool[0];
            pool.RemoveAt(0);
            go.SetActive(true);
            return go;
        }
        return null;
    }
    // Return the object back into the pool
    // Doesn't check whether it is already in the pool
    public void Return(GameObject obj)
    {
        if (obj == null)
        {
            Debug.LogWarning("Tried to return Null object");
            return;
        }
        obj.SetActive(false);
        pool.Add(obj);
    }
}
