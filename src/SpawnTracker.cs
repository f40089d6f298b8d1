/*
 * Maps integer spawn IDs to scene transforms set in the inspector and falls back to a default
 * point when an ID has no match. The instance is the first tracker to wake, or one found on first
 * use.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class SpawnTracker : MonoBehaviour
{
    private static SpawnTracker _instance;
    public static SpawnTracker instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SpawnTracker>();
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
    [Serializable]
    public struct KVP
    {
        [SerializeField]
        public int id;
        [SerializeField]
        public Transform transform;
    }

    public Transform DefaultSpawnPoint;
    public List<KVP> SpawnPoints;
    public Transform GetPointFromID(int id)
    {
        Transform spawnPoint = DefaultSpawnPoint;

        // If no entry matches, Find returns a default KVP whose transform is null, so the default
        // point is used. If IDs repeat, the first match wins.
        Transform match = SpawnPoints.Find(delegate (KVP x) {
            return x.id == id;
        }).transform;
        if (match != null) spawnPoint = match;
        return spawnPoint;
    }

    public static Transform GetSpawnPoint(int id)
    {
        // Reads _instance directly, skipping the lazy lookup in instance, so a tracker must
        // already have woken or been assigned.
        return _instance.GetPointFromID(id);
    }
}
