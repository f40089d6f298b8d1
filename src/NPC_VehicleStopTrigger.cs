/*
 * Halts a vehicle entity while an NPC or player is inside its box trigger and frees it when they
 * leave. If the vehicle stays held, Update's countdown runs out after 8 seconds. That opens a 5
 * second phase window in which the vehicle may move and all trigger callbacks are ignored.
 * Stopping against an NPC with the vehicle's own entity ID also copies that NPC's speed stats onto
 * the vehicle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NPC_VehicleStopTrigger : MonoBehaviour
{
	public Entity vehicle;
	BoxCollider _col;
	BoxCollider col
	{
		get
		{
			if (_col == null)
			{
				_col = GetComponent<BoxCollider>();
			}
			return _col;
		}
		set
		{
			_col = value;
		}
	}

	public bool monitor;

	bool stuck;
	bool phaseThrough;

	float unstuckTimer;
	float unstuckMaxTime = 8f;
	float phaseTime = 5f;

	#region Native caches
	static int mask = -1;
	#endregion

	void Awake()
	{
		// mask has the bits of the NPCs and Player layers; being static, it is shared by every
		// instance and rewritten on each Awake.
		mask = 1 << LayerMask.NameToLayer("NPCs") | 1 << LayerMask.NameToLayer("Player");

		var rb = GetComponentInParent<Rigidbody>();
		// Unity sends trigger events only when a Rigidbody is involved, so with none on the
		// parents a kinematic one is added and the object moves to the Stop Triggers layer.
		if (!rb)
		{
			gameObject.AddComponent<Rigidbody>().isKinematic = true;
			gameObject.layer = LayerMask.NameToLayer("Stop Triggers");
		}
	}

	void Update()
	{
		if (monitor)
		{
			print(stuck);
			print(unstuckTimer);
		}
		if (stuck)
		{
			unstuckTimer -= Time.deltaTime;
		}
		// unstuckTimer starts at 0, so the first Update already resets it to 8 and opens a phase
		// window.
		if (unstuckTimer <= 0f)
		{
			stuck = false;
			unstuckTimer = unstuckMaxTime;

			AllowPhasing();
		}
	}

	void AllowPhasing()
	{
		if (!phaseThrough)
		{
			StartCoroutine(Phase());
		}
	}

	IEnumerator Phase()
	{
		// reset vehicle
		vehicle.canMove = true;
		// While phaseThrough is true every trigger callback returns early, so the vehicle cannot
		// be stopped again for phaseTime seconds.
		phaseThrough = true;
		stuck = false;

		yield return new WaitForSeconds(phaseTime);
		
		// set phase back to false
		phaseThrough = false;
	}


	void OnTriggerEnter(Collider other)
	{
		if (phaseThrough)
			return;
		if (!vehicle.canMove)
			return;
		// The vehicle's own controller and child colliders are skipped so the vehicle does not
		// block itself.
		if (other == vehicle.ccont)
			return;
		if (other.transform.IsChildOf(vehicle.transform))
			return;

		if ((1 << other.gameObject.layer & mask) != 0)
		{
			vehicle.canMove = false;
			var npc = other.GetComponent<NPCController>();
			if (npc && npc.GetEntityID() == vehicle.GetEntityID())
			{
				vehicle.Speed.SetBaseValue(npc.Speed.baseValue);
				vehicle.Speed.stat = npc.Speed.stat;
			}
			// The countdown restarts only on the first block; later entries while still stuck
			// leave the running timer alone.
			if (!stuck)
			{
				unstuckTimer = unstuckMaxTime;
			}
			if (!phaseThrough)
			{
				stuck = true;
			}
		}
	}

	/// <summary>
	/// Stops the vehicle again on each physics step an NPC or player keeps overlapping, without
	/// touching the countdown.
	/// </summary>
	void OnTriggerStay(Collider other)
	{
		if (phaseThrough)
			return;
		if (!vehicle.canMove)
			return;
		if (other == vehicle.ccont)
			return;
		if (other.transform.IsChildOf(vehicle.transform))
			return;

		if ((1 << other.gameObject.layer & mask) != 0)
		{
			vehicle.canMove = false;
			var npc = other.GetComponent<NPCController>();
			if (npc && npc.GetEntityID() == vehicle.GetEntityID())
			{
				vehicle.Speed.SetBaseValue(npc.Speed.baseValue);
				vehicle.Speed.stat = npc.Speed.stat;
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (phaseThrough)
			return;
		// Exit only matters while the vehicle is currently stopped.
		if (vehicle.canMove)
			return;
		if (other == vehicle.ccont)
			return;
		if (other.transform.IsChildOf(vehicle.transform))
			return;

		if ((1 << other.gameObject.layer & mask) != 0)
		{
			vehicle.canMove = true;
			// No longer held up, so the 8 second countdown stops and cannot start phasing later.
			stuck = false;
		}
	}
}
