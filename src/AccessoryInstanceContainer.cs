/*
 * At Awake, instantiates every prefab from five prefab arrays under a hidden child object, indexed
 * by player and slot, and points GMRewrite.accessories at each instance's Accessory data. In
 * Start, each instance's data is replaced by whatever GMRewrite.GetAccessoryData returns for that
 * index pair. Lookups take a player index plus a slot or an accessory ID and give null when
 * nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class AccessoryInstanceContainer : MonoBehaviour{

	private static AccessoryInstanceContainer _instance;
	/// <summary>
	/// Falls back to a scene search when no Awake has set the instance yet.
	/// </summary>
	public static AccessoryInstanceContainer instance{
		get{
			if(_instance == null){
				_instance = FindObjectOfType<AccessoryInstanceContainer>();
			}
			return _instance;
		}
	}

	private GameObject Container;
	public bool persist;

	public AccessoryMB[] PAPrefabs, BAPrefabs, GAPrefabs, MAPrefabs, CAPrefabs;

	private AccessoryMB[] PAInstances, BAInstances, GAInstances, MAInstances, CAInstances;
	public List<AccessoryMB[]> allAccessories;

	void Awake(){
		if(_instance == null){
			_instance = this;
		}

		Initialize();

		if(persist)
			DontDestroyOnLoad(_instance);
	}

	void Start(){
		SetAccessoryData();
	}

	public AccessoryMB GetAccessoryInstance(int playerID, int index){
		if(playerID < 0 || playerID > allAccessories.Count - 1)
			return null;
		if(index < 0 || index > allAccessories[playerID].Length - 1)
			return null;

		return allAccessories[playerID][index];
	}


	/// <summary>
	/// Linear scan that returns the first slot whose accessory ID matches.
	/// </summary>
	public AccessoryMB GetAccessoryInstanceByID(int playerID, int accessoryID){
		if(playerID < 0 || playerID > allAccessories.Count - 1)
			return null;
		
		for(int i = 0; i < allAccessories[playerID].Length; i++){
			AccessoryMB aMB = GetAccessoryInstance(playerID, i);

			if(aMB.accessory.ID == accessoryID)
				return aMB;
		}

		return null;
	}

	private void Initialize(){
		Container = new GameObject("AIC");
		// A child, so a kept container keeps its instances over a scene load.
		Container.transform.SetParent(transform, false);

		// List order fixes the player index: 0 PA, 1 BA, 2 MA, 3 GA, 4 CA, which differs from the
		// field order.
		List<AccessoryMB[]> allPrefabs = new List<AccessoryMB[]>{PAPrefabs, BAPrefabs, MAPrefabs, GAPrefabs, CAPrefabs};
		allAccessories = new List<AccessoryMB[]>{PAInstances, BAInstances, MAInstances, GAInstances, CAInstances};

		GMRewrite.accessories = new Accessory[allAccessories.Count][];
		for(int i = 0; i < allPrefabs.Count; i++){
			allAccessories[i] = new AccessoryMB[allPrefabs[i].Length];
			GMRewrite.accessories[i] = new Accessory[allAccessories[i].Length];
			for(int j = 0; j < allPrefabs[i].Length; j++){
				allAccessories[i][j] = Instantiate(allPrefabs[i][j]);
				allAccessories[i][j].transform.SetParent(Container.transform);
				GMRewrite.accessories[i][j] = allAccessories[i][j].accessory;
			}
		}
		// Deactivating the container hides all instances at once.
		Container.SetActive(false);
	}

	/// <summary>
	/// Runs in Start, so Initialize has already filled every array; a null from GMRewrite keeps the
	/// prefab's own data.
	/// </summary>
	private void SetAccessoryData(){
		for(int i = 0; i < allAccessories.Count; i++)
		{
			for(int j = 0; j < allAccessories[i].Length; j++){

				Accessory newAccess = GMRewrite.GetAccessoryData(i,j);
				if(newAccess != null)
					allAccessories[i][j].accessory = newAccess;
			}
		}
	}
}

public class AccessoryMB : MonoBehaviour{
	public Sprite image;
	public Accessory accessory;
}
