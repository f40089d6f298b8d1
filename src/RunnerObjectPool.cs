/*
 * Keeps a fixed list of pre-made, inactive copies of a prefab and uses each object's active flag
 * as its in-use mark. Taking activates the first inactive entry, and returning deactivates it.
 * Delayed returns run as coroutines on a MonoBehaviour the caller passes in, because this plain
 * serializable class cannot start coroutines itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RunnerObjectPool
{
    public List<GameObject> pool = new List<GameObject>();

    public RunnerObjectPool(GameObject prefab, int count)
    {
        pool = CreatePool(prefab, null, count);
    }

    public RunnerObjectPool(GameObject prefab, Transform parent, int count)
    {
        pool = CreatePool(prefab, parent, count);
    }

    public static List<GameObject> CreatePool(GameObject prefab, Transform parent, int count)
    {
        List<GameObject> newPool = new List<GameObject>();
        // A count of zero or less gives an empty pool.
        for (int i = 0; i < count; i++)
        {
            GameObject obj = GameObject.Instantiate(prefab);
            obj.transform.SetParent(parent);
            obj.SetActive(false);
            newPool.Add(obj);
        }
        return newPool;
    }

    public GameObject TakeFromPool()
    {
        // Returns null when every entry is active; the pool never grows.
        GameObject obj = pool.Find(x => !x.activeSelf);
        if (obj)
        {
            obj.SetActive(true);
            return obj;
        }
        return null;
    }

    public void Return(GameObject obj)
    {
        // An object from outside the pool is left untouched apart from the warning.
        if (pool.Contains(obj))
        {
            obj.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Pool does not contain this Object");
        }
    }

    public void Return(MonoBehaviour m, GameObject obj, float delay)
    {
        Return(m, obj, delay, () => { });
    }

    public void Return(MonoBehaviour m, GameObject obj, float delay, Action act)
    {
        m.StartCoroutine(returnAfterDelay(obj, delay, act));
    }

    private IEnumerator returnAfterDelay(GameObject obj, float delay, Action act)
    {
        yield return new WaitForSeconds(delay);
        if (pool.Contains(obj))
        {
            obj.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Pool does not contain this Object");
        }
        // The callback still runs when obj was not in the pool.
        if (act != null)
        {
            act();
        }
    }
}
