/*
 * Spawns pooled NPC citizens onto random patrol paths near the player. Initialize builds one
 * ObjectPool per prefab, each holding SpawnCount objects. While canSpawn is true, Update spawns
 * one citizen from a random pool every spawnTimer seconds, and SpawnCitizens spawns a batch at
 * once. Each spawned citizen is recorded with its source pool, so ReturnAllCitzens can hand every
 * one back to the right pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityPopulationManager : MonoBehaviour {

    public int SpawnCount = 6;
    public GameObject[] npcPrefabs;
	public GameObject npcContainer; // gameobject containing spawned NPCs
    public float spawnTimer = 1f;
	public Transform[] pathParents;
    private ObjectPool[] pools;
    public float maxRange = 500f;

    public bool canSpawn = true;

	private List<KeyValuePair<ObjectPool,GameObject>> ActiveCitizens = new List<KeyValuePair<ObjectPool, GameObject>>();

	float oldTime;

	void Start ()
	{
		Initialize();
    }

    public void Initialize()
    {
        // The pools must exist before Update or SpawnCitizens runs. Start calls this, and calling
        // it again replaces the pools.
        pools = new ObjectPool[npcPrefabs.Length];
        for (int i = 0; i < pools.Length; i++)
        {
            pools[i] = new ObjectPool(SpawnCount, npcPrefabs[i]).SetContainer(npcContainer);
        }
    }

	void Update ()
	{
		if (canSpawn)
		{
			// With spawnTimer 1 and oldTime 10.0, the next spawn happens on the first frame after
			// time 11.0.
			if (oldTime + spawnTimer < Time.time)
			{
				int poolIndex = Random.Range(0, pools.Length);
				SpawnNewCitizen(pools[poolIndex]);
				oldTime = Time.time;
			}
		}
	}

	public void ReturnAllCitzens()
	{
		for (int i = 0; i < ActiveCitizens.Count; i++)
		{
			var currentKVP = ActiveCitizens[i];
			currentKVP.Key.Return(currentKVP.Value);
		}

		ActiveCitizens.Clear();
	}

	public void SpawnCitizens(int count)
	{
		if (!canSpawn)return;

		for (int i = 0; i < count; i++)
        {
            int poolIndex = Random.Range(0, pools.Length);
            SpawnNewCitizen(pools[poolIndex]);
        }
    }

    public void SpawnNewCitizen(ObjectPool pool)
    {
        if (!canSpawn)return;

        var newCitizen = pool.GetNext();
		if (newCitizen == null) return;

		if (newCitizen.GetComponent<Entity>())
		{
			Entity citizenEntity = newCitizen.GetComponent<Entity>();

			// A path parent is picked at random, then one of its children becomes the waypoint the
			// citizen starts at.
			int pathIndex = Random.Range(0, pathParents.Length);
			Transform randomTransformParent = pathParents[pathIndex];

			int targetIndex = Random.Range(0, randomTransformParent.childCount);
			Transform randomTarget = randomTransformParent.GetChild(targetIndex);

			// The int overload of Random.Range excludes the max, so speed is 0 to 4.
			citizenEntity.Speed.stat = Random.Range(0, 5);

			bool dir = Random.value <= 0.5f;

			// The ray starts 10 units above the waypoint. The mask ~(1 << layer) hits every layer
			// except the entity's GroundLayerCheck layer.
			Ray groundCheck = new Ray(randomTarget.position + Vector3.up * 10, Vector3.down);
			RaycastHit rayHit;

			if (Physics.Raycast(groundCheck, out rayHit, Mathf.Infinity, ~(1 << (int)citizenEntity.GroundLayerCheck)))
			{
				Vector3 point = rayHit.point;

				Vector3 playerPos = GMRewrite.currentCharacter.transform.position;
				Vector3 playerPointOffset = playerPos - point;

				// A ground point more than maxRange (500 by default) from the player sends the
				// object straight back to its pool.
				if (Mathf.Abs(playerPointOffset.magnitude) > maxRange)
				{
                    pool.Return(newCitizen);
                    return;
				}

				// Rotation is set before position because the position uses transform.right. The
				// citizen faces the waypoint's yaw or 180 degrees away from it, so yaw 90 gives 90
				// or -90.
				citizenEntity.transform.rotation = dir
									   ? Quaternion.Euler(Vector3.up * randomTarget.rotation.eulerAngles.y)
									   : Quaternion.Euler(Vector3.up * (randomTarget.rotation.eulerAngles.y - 180f));
				citizenEntity.transform.position = point + Vector3.up + citizenEntity.transform.right * citizenEntity.initialPatrolOffset;
			}

			// If the ray hit nothing, the citizen keeps its previous transform but still gets a
			// patrol.
			AI_PatrolMovement patrol = MovementBase.CreatePatrol();
			patrol.deadzone = citizenEntity.initialDeadZone;
			patrol.direction = dir;
			patrol.horizontalOffset = citizenEntity.initialPatrolOffset;
			patrol.runDistanceThreshold = 500f;
			patrol.slowDownThreshold = 0f;
			patrol.SetWaypoints(randomTransformParent, patrol.direction);
			patrol.currentTarget = randomTarget;
			citizenEntity.SetMovement(patrol);
			ActiveCitizens.Add(new KeyValuePair<ObjectPool, GameObject>(pool, newCitizen));
		}
    }
}
