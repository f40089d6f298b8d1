/*
 * Runs a mission where the player reaches a roll trigger, rolls there, gets petted by a character,
 * and then crosses a finish line. Entry places the Victim at its start and shows the opening
 * dialogue, which releases control when it closes. UpdateExtension watches two colliders. Rolling
 * inside RollTrigger starts the Rolling coroutine, which positions the player, runs the IK-driven
 * pet coroutine, and then turns on FinishLine. Touching FinishLine wins. ExitToState stops any
 * petting still in progress, clears the IK state, and rebuilds the scene for the next entry,
 * showing extra dialogue first on a win.
 */
using System.Collections;
using UnityEngine;

public class Mission02_3Extension : MissionExtension {
	public Entity Victim;
	public Transform VictimStart;
	public Transform VictimEnd;
	public Collider RollTrigger;
	public Collider FinishLine;
	/// <summary>
	/// Entity IDs that get the small-dog treatment in Rolling: the Victim pets instead of the
	/// Opponent, and the gap is shorter outside first person.
	/// </summary>
	public int[] smallDogIDs;
	public bool rollReady;
	/// <summary>
	/// When true, Rolling switches to the LOOK control method for the petting and restores the
	/// previous one afterwards.
	/// </summary>
	public bool firstPerson;

	public Mission02_3Extension(MissionState state) : this(state.context) { }
	public Mission02_3Extension(MissionContext context) {
		this.context = context;
	}

	public override void PreEntry() {
		base.PreEntry();
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
	}

	public override void Entry() {
		context.gizmoColor = Color.blue;

		Victim.transform.position = VictimStart.position;
		Victim.transform.rotation = VictimStart.rotation;

		DialogueComic.instance.DisplayDialogue(context.dialogue, 0, delegate {
			context.Player.canMove = true;
			GMRewrite.canChangeControl = true;
			AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
			AudMgr.PlayBGM(context.MissionSong);
		});
	}

	public override void UpdateExtension() {
		// Recomputed every frame from a bounds overlap. A deactivated trigger never counts as
		// ready, so after the trigger is hidden the roll cannot fire again.
		rollReady = RollTrigger.gameObject.activeInHierarchy && RollTrigger.bounds.Intersects(context.Player.GetComponent<Collider>().bounds);

		if ((context.Player as PlayerController).rolling && rollReady) {
			// Hiding the trigger before starting the coroutine means a roll that lasts several
			// frames starts Rolling only once.
			RollTrigger.gameObject.SetActive(false);
			rollReady = false;
			StartCoroutine(Rolling());
		}

		if (FinishLine.gameObject.activeInHierarchy) {
			if (FinishLine.bounds.Intersects(context.Player.GetComponent<Collider>().bounds)) {
				context.Win = true;
				Exit();
			}
		}
	}

	IEnumerator Rolling() {
		// Gap in units between the player and the petter. For example, a small dog outside first
		// person stands 3.5 units away, and every other case stands 6.5 units away.
		float distance = 6.5f;
		bool smallDog = false;
		for (int i = 0; i < smallDogIDs.Length; i++) {
			if (context.Player.GetEntityID() == smallDogIDs[i]) {
				smallDog = true;
				if (!firstPerson)
				distance = 3.5f;
			}
		}
		context.Opponent.anim.SetBool("Talking", false);
		Victim.anim.SetBool("Talking", false);
		// The two-second wait lets the roll finish before control is taken away.
		yield return new WaitForSeconds(2);
		GMRewrite.canChangeControl = false;
		context.Player.canMove = false;

		Entity petter = smallDog ? Victim : context.Opponent;

		Vector3 dir = petter.transform.position - context.Player.transform.position;
		context.Player.transform.rotation = Quaternion.LookRotation(dir.normalized);
		// Moves the player back along the line to the petter by distance, so the two face each
		// other at that gap. The petter is then turned along the reversed direction.
		context.Player.transform.position = petter.transform.position - dir.normalized * distance;
		petter.transform.rotation = Quaternion.LookRotation(-dir.normalized);

		if (firstPerson) {
			GMRewrite.canChangeControl = true;
			GMRewrite.ChangeControlMethod((int)CMRewrite.LOOK);
			GMRewrite.canChangeControl = false;
		}

		// Waits for the whole pet coroutine; in first person the control method is switched to LOOK
		// for its duration and then restored, the flag raised just for each switch.
		yield return Pet(petter as NPCController, context.Player as PlayerController);

		if (firstPerson) {
			GMRewrite.canChangeControl = true;
			GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);
			GMRewrite.canChangeControl = false;
		}

		yield return new WaitForSeconds(0.5f);
		RollTrigger.gameObject.SetActive(false);
		// The delegate runs only after the dialogue closes, so the finish line and movement come
		// back only then.
		DialogueComic.instance.DisplayDialogue(context.dialogue, 7, delegate {
			FinishLine.gameObject.SetActive(true);
			context.Player.canMove = true;
			GMRewrite.canChangeControl = true;
		});

	}

	/// <summary>
	/// Returns the started Coroutine so Rolling can yield on it and wait until the whole petting
	/// sequence ends.
	/// </summary>
	Coroutine Pet(NPCController npc, PlayerController player) {
		return StartCoroutine(pet(npc, player));
	}

	/// <summary>
	/// Kept as a field so ExitToState can clear the IK targets and weights if an exit interrupts
	/// the petting.
	/// </summary>
	NPC_IKAddon nia;
	IEnumerator pet(NPCController npc, PlayerController player) {
		nia = npc.GetComponent<NPC_IKAddon>();
		// The NPC's left hand goes to the player's right-head target and its right hand to the
		// left one.
		nia.leftHandObj = player.RightHeadIKTarget;
		nia.rightHandObj = player.LeftHeadIKTarget;
		nia.lookObj = player.transform;
		nia.ikActive = true;
		npc.anim.SetBool("PetDog", true);
		float fraction = 0;
		// The hand IK weights rise from 0 to 1 over about one second of frame time, then fall back
		// to 0 after the two-second hold.
		while (fraction < 1) {
			fraction += Time.deltaTime;
			nia.leftWeight = nia.rightWeight = fraction;
			yield return null;
		}
		// Called once the hands have fully reached the head.
		player.GetPet(2, 4);
		yield return new WaitForSeconds(2);
		npc.anim.SetBool("PetDog", false);
		while (fraction > 0) {
			fraction -= Time.deltaTime;
			nia.leftWeight = nia.rightWeight = fraction;
			yield return null;
		}
		nia.leftHandObj = null;
		nia.rightHandObj = null;
		nia.lookObj = null;
		nia.ikActive = false;
		yield return null;
	}

	public override void Exit() {
		Exit(true);
	}

	public override void Exit(bool fade) {
		// exited belongs to the base class. When it is already true this call does nothing, so
		// repeated finish-line overlaps cannot exit twice.
		if (exited == false) {
			print("Exiting");
			base.ExitToState(context.state, fade);
		}
	}

	/// <summary>
	/// StopAllCoroutines and the IK reset below undo an interrupted petting, so no hand weights,
	/// PetDog flags or first-person control carry over into the next attempt.
	/// </summary>
	public override void ExitToState(MissionState state, bool fade) {
		GMRewrite.canChangeControl = false;
		context.Player.canMove = false;
		StopAllCoroutines();
		context.Player.StopAllCoroutines();
		Victim.anim.SetBool("PetDog", false);
		context.Opponent.anim.SetBool("PetDog", false);
		if (nia != null) {
			if (firstPerson && nia.ikActive) {
				GMRewrite.canChangeControl = true;
				GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);
				GMRewrite.canChangeControl = false;
			}
			nia.leftWeight = nia.rightWeight = 0;
			nia.leftHandObj = null;
			nia.rightHandObj = null;
			nia.lookObj = null;
			nia.ikActive = false;
		}
		context.state = state;

		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
		if (context.Win) {
			// On a win, dialogue plays before the fade, and the scene is reset only inside the
			// fade callback. The losing path runs the same reset, either behind a fade or at once.
			DialogueComic.instance.DisplayDialogue(context.dialogue, 13, 14, 3, delegate {
				Fader.instance.Fade(Color.black, 1f, false, delegate {
					RollTrigger.gameObject.SetActive(true);
					FinishLine.gameObject.SetActive(false);
					context.state.Entry();
					Victim.transform.position = VictimEnd.position;
					Victim.transform.rotation = VictimEnd.rotation;
					context.Opponent.SetMovement(MovementBase.CreateIdle());
					PlayAnimOnAwake pa = context.Opponent.GetComponent<PlayAnimOnAwake>();
					// Restarts the scripted idle animations of both characters, each with its own
					// configured offset.
					pa.PlayOnAwake(pa.offset);
					pa = Victim.GetComponent<PlayAnimOnAwake>();
					pa.PlayOnAwake(pa.offset);
				});
			});
		}
		else {
			System.Action callback = delegate {
				RollTrigger.gameObject.SetActive(true);
				FinishLine.gameObject.SetActive(false);
				context.state.Entry();
				Victim.transform.position = VictimEnd.position;
				Victim.transform.rotation = VictimEnd.rotation;
				context.Opponent.SetMovement(MovementBase.CreateIdle());
				PlayAnimOnAwake pa = context.Opponent.GetComponent<PlayAnimOnAwake>();
				pa.PlayOnAwake(pa.offset);
				pa = Victim.GetComponent<PlayAnimOnAwake>();
				pa.PlayOnAwake(pa.offset);
			};
			if (fade) {
				Fader.instance.Fade(Color.black, 1f, false, callback);
			}
			else {
				callback();
			}
		}
	}

	public override void OnTriggerEnter(Collider col) {
	}
}
