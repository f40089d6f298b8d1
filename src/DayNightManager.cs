/*
 * Stores a list of time-of-day presets and applies one to the scene: skybox, fog, ambient color, a
 * single active light, street lamp color and each preset's enable and disable lists. Presets are
 * looked up by id or by case-insensitive name through the lazily found static instance. Applying a
 * preset records its id in currentTimeOfDayID and tells every city population manager whether
 * spawning is allowed, returning their citizens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DayNightManager : MonoBehaviour {

    public static int currentTimeOfDayID;

    [Header( "Do not Change" )]
    public Material StreetLightMaterial;
    public Color LampOff;
    public Color LampOn;

    public List<TimeOfDay> TimeOfDayList = new List<TimeOfDay>();

    private static DayNightManager _instance = null;

    public static DayNightManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DayNightManager>();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

	[System.Serializable]
	public struct TimeOfDay
	{
		public int id;
		public string name;
		public Material skybox;
		public Color fogColor;
		public Color ambient;
		public GameObject light;
		public bool lampsOn;
		public bool peopleOn;
		public GameObject[] Enable;
		public GameObject[] Disable;

		public bool MatchID(int id)
		{
			if (this.id == id) { return true; }
			return false;
		}

		public bool MatchName(string name)
		{
			// Both sides are lowered, so "Night" matches "night".
			if (String.Equals(this.name.ToLower(), name.ToLower()))
			{
				return true;
			}
			return false;
		}
	}

	public static TimeOfDay GetTimeOfDayByName(string name)
	{
		// List.Find on a struct list returns a default TimeOfDay when nothing matches, with id 0
		// and null references.
		return instance.TimeOfDayList.Find(x => x.MatchName(name));
	}

	public static TimeOfDay GetTimeOfDayByID(int id)
	{
		return instance.TimeOfDayList.Find(x => x.MatchID(id));
	}

	static void DisableLights()
	{
		for (int i = 0; i < instance.TimeOfDayList.Count; i++)
		{
			instance.TimeOfDayList[i].light.SetActive(false);
		}
	}

    public void SetTimeOfDayByID(int i)
    {
        SetTimeOfDay(GetTimeOfDayByID(i));
    }

	public static void SetTimeOfDay(TimeOfDay tod)
	{
		// Every preset's light is switched off first, so only the chosen preset's light remains
		// active.
		DisableLights();

		RenderSettings.skybox = tod.skybox;
		RenderSettings.fogColor = tod.fogColor;
		RenderSettings.ambientSkyColor = tod.ambient;
		tod.light.SetActive(true);
        if (tod.lampsOn)
        {
            instance.StreetLightMaterial.color = instance.LampOn;
        }
        else
        {
            instance.StreetLightMaterial.color = instance.LampOff;
        }

		// Null or empty arrays are skipped.
		if (tod.Enable != null && tod.Enable.Length > 0)
		{
			for (int i = 0; i < tod.Enable.Length; i++)
			{
				tod.Enable[i].SetActive(true);
			}
		}

		if (tod.Disable != null && tod.Disable.Length > 0)
		{
			for (int i = 0; i < tod.Disable.Length; i++)
			{
				tod.Disable[i].SetActive(false);
			}
		}

		currentTimeOfDayID = tod.id;

        // Unity's bool conversion skips this when there is no tracker in the scene.
        if (CityPopManTracker.instance)
        {
            CityPopulationManager[] popMans = CityPopManTracker.instance.GetAll();
            for (int i = 0; i < popMans.Length; i++)
            {
                popMans[i].canSpawn = tod.peopleOn;
                // Citizens are returned on every change, even when peopleOn stays true, so
                // existing walkers are cleared and each manager's timer spawns new ones
                // afterwards.
                popMans[i].ReturnAllCitzens();
            }

        }
	}

    void Awake()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<DayNightManager>();
        }
    }
}
