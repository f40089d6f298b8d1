/*
 * Runs a petting interaction between an NPC and the player. Stagger filters which pairs qualify by
 * entity ID. RollOver then suspends the NPC's movement, locks player control and turns the two to
 * face each other. It places the NPC at a size-dependent distance and waits for the petting
 * coroutine. Afterwards it restores control, adds 5 to the score and returns the NPC's movement.
 * pet raises the NPC's hand IK weights over about a second, starts the player's head wiggle, then
 * fades the weights back down.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NPC_RollTrigger
{
	 static int[] smallDogIDs = new int[] { 1, 2 };	// dogs
	 static int childID = 21; // child

	public static void Stagger(Entity npc, Entity player)
	{
		// Small-dog players may interact only with the child NPC, and every other player only with
		// non-child NPCs.
		bool smallDog = smallDogIDs.Any(x => x == player.GetEntityID());

		if (!npc.allowSpecialInteractions)
			return;
		if (!smallDog && npc.GetEntityID() == childID)
			return;
		if (smallDog && npc.GetEntityID() != childID)
			return;

		// The sequence starts only while the NPC cannot move.
		if (!npc.canMove)
			npc.StartCoroutine(RollOver(npc, player, smallDog));

	}

	private static IEnumerator RollOver(Entity npc, Entity player, bool smallDog)
	{

		// determine distance var based on size of player
		float distance = 6.5f;
		if (smallDog)
			distance = 3.5f;

		// store movement
		MovementBase movement = npc.movement;
		// Clearing movement stops the NPC from driving itself during the sequence; the saved
		// reference is restored at the end.
		npc.SetMovement(null);

		yield return new WaitForSeconds(2f);

		GMRewrite.canChangeControl = false;
		player.canMove = false;

		Vector3 dir = (npc.transform.position - player.transform.position);
		dir.y = 0f;
		player.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
		npc.transform.rotation = Quaternion.LookRotation(-dir, Vector3.up);
		// One frame passes after turning before the NPC is placed distance units from the player
		// along the facing line.
		yield return null;

		npc.transform.position = player.transform.position + dir.normalized * distance;

		// Yielding the returned Coroutine makes RollOver wait until the whole petting sequence
		// finishes.
		yield return Pet(npc as NPCController, player as PlayerController);

		// go back
		yield return new WaitForSeconds(0.5f);
		player.canMove = true;

		// reward player with score boost
		GMRewrite.SetScore(GMRewrite.GetScore() + 5);
		GMRewrite.canChangeControl = true;

		yield return new WaitForSeconds(0.5f);
		npc.SetMovement(movement);
		npc.canMove = true;
	}

	static Coroutine Pet(NPCController npc, PlayerController player)
	{
		return npc.StartCoroutine(pet(npc, player));
	}
	static IEnumerator pet(NPCController npc, PlayerController player)
	{
		var nia = npc.GetComponent<NPC_IKAddon>();
		nia.leftHandObj = player.RightHeadIKTarget;
		nia.rightHandObj = player.LeftHeadIKTarget;
		nia.lookObj = player.transform;
		nia.ikActive = true;

		npc.anim.SetBool("PetDog", true);

		float w = 0f;
		// The weight climbs from 0 by frame time, reaching 1 after about one second; after the 2
		// second hold it falls back the same way.
		while (w < 1f)
		{
			w += Time.deltaTime;
			nia.leftWeight = nia.rightWeight = w;
			yield return null;
		}

		player.GetPet(2f, 4f);

		yield return new WaitForSeconds(2f);



		npc.anim.SetBool("PetDog", false);

		while (w > 0f)
		{
			w -= Time.deltaTime;
			nia.leftWeight = nia.rightWeight = w;
			yield return null;
		}

		nia.leftHandObj = null;
		nia.rightHandObj = null;
		nia.lookObj = null;
		nia.ikActive = false;

		yield return null;
	}
}
