/*
 * Holds the scene's list of city population managers, each tagged with an id and a rare flag. The
 * static instance is set in Awake or found lazily. GetAll returns every manager in list order, and
 * GetRegulars returns only those whose rare flag is false.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CityPopManTracker : MonoBehaviour
{

    public static CityPopManTracker _instance;
    public PopTracker[] cityPopMans;

    public static CityPopManTracker instance
    {
        get
        {

            if (_instance == null)
            {
                _instance = FindObjectOfType<CityPopManTracker>();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    public CityPopulationManager[] GetAll()
    {
        int length = cityPopMans.Length;
        CityPopulationManager[] managers = new CityPopulationManager[length];
        for (int i = 0; i < length; i++)
        {
            managers[i] = cityPopMans[i].popMan;
        }
        return managers;
    }

    public CityPopulationManager[] GetRegulars()
    {
        // For entries A (rare), B and C, the result is [B, C], with list order kept.
        List<PopTracker> regulars = cityPopMans.ToList().FindAll(x => x.rare == false);
        int length = regulars.Count;
        CityPopulationManager[] managers = new CityPopulationManager[length];
        for (int i = 0; i < length; i++)
        {
            managers[i] = regulars[i].popMan;
        }
        return managers;
    }

    /// <summary>
    /// Serializable so that entries can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public struct PopTracker
    {
        public CityPopulationManager popMan;
        public int id;
        public bool rare;
    }
}
