/*
 * Runs a purse-snatch chase. PreEntry resets the timer, stages the victim and freezes the player.
 * Entry shows the stolen item and plays a snatch cutscene and a countdown before handing control
 * back. UpdateExtension ticks the timer once the cutscene ends, swaps the main button to catch
 * within minimumDistance of the thief, and after a catch plays a takedown that moves the item to
 * the player. The mission ends on timeout, on returning the item to the victim, or right after the
 * takedown when there is no victim. It then fades out and resets the item, victim and opponent.
 */
using UnityEngine;
using System.Collections;

public class PurseSnatchExtension : MissionExtension {

	/// <summary>
	/// Distance in world units, used both to enable catching near the thief and to hand the item
	/// back to the victim.
	/// </summary>
	public float minimumDistance = 10.0f;
	public Transform RaceTrack;

	private float timer;
	/// <summary>
	/// This stays false through the cutscene, so mission time only starts counting once the thief
	/// has a patrol and can move.
	/// </summary>
	private bool tickTimer;

	public Entity Victim;
	public Transform VictimStart, VictimEnd;

	public PurseSnatchExtension(MissionState state) : this(state.context) { }
	public PurseSnatchExtension(MissionContext context) : base() { this.context = context; }

	public override void PreEntry() {
		base.PreEntry();

		timer = context.MissionTime;

		//position the victim at the start, standing still
		if (Victim) {
			Victim.SetMovement( MovementBase.CreateIdle() );
			Victim.transform.position = VictimStart.position;
			Victim.transform.forward = VictimStart.forward;
		}

		//disable control here
		GMRewrite.canChangeControl = false;
		context.Player.canMove = false;
		context.Win = false;

		recoveredItem = false;
		tickTimer = false;

		// The difficulty multiplier scales both the thief's agility and its speed for this run.
		context.Opponent.Agility.SetMultiplier(context.MissionDifficultyMultiplier);
		context.Opponent.Speed.SetMultiplier(context.MissionDifficultyMultiplier);

		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1.0f);
		// Stops any coroutines still running on the shared context before the new cutscene
		// coroutine starts.
		context.StopAllCoroutines();
	}

	public override void Entry() {
		//Gizmo Color
		context.gizmoColor = Color.blue;

		if (Victim) {
			Victim.gameObject.SetActive(true);
		}

		if (context.StolenItem)
			context.StolenItem.SetActive(true);

		InputController.SetRaceTime(timer);

		//start cutscene here
		Cutscene( () => { CenterScreenText.instance.Countdown(() => {
			AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0.0f);

			AudMgr.PlayBGM(context.MissionSong);
			GMRewrite.canChangeControl = true;

			ObjectiveArrow.SetTarget(context.Opponent.transform);
			context.Player.canMove = true;
		}); });
	}

	public void Cutscene(System.Action act) {
		context.Opponent.SetMovement( MovementBase.CreateIdle(true) );
		context.Opponent.canMove = false;

		context.StartCoroutine( CutsceneCoroutine(act) );
	}

	public IEnumerator CutsceneCoroutine(System.Action act) {
		// Assumes StolenItem is set; with no victim the thief snatches where he stands.
		if (Victim) {
			context.StolenItem.transform.SetParent(Victim.HandSocket, false);

			// Places the thief 6 units in front of the victim, turned to face the victim.
			context.Opponent.transform.position = Victim.transform.position + Victim.transform.forward*6;
			context.Opponent.transform.forward = -Victim.transform.forward;
		}

		yield return new WaitForSeconds(1.0f);

		// The snatch trigger fires one second in. The victim reacts 0.125 s later, and the item
		// moves to the thief's hand another 0.125 s after that.
		context.Opponent.anim.SetTrigger("SnatchPurse 0");
		yield return new WaitForSeconds(0.125f);
		if (Victim)
			Victim.anim.SetBool("PurseStolen", true);

		yield return new WaitForSeconds(0.125f);
		context.StolenItem.transform.SetParent(context.Opponent.HandSocket, false);

		yield return new WaitForEndOfFrame();

		// A one-way, non-looping patrol along the RaceTrack waypoints with both slowdowns off, so
		// the thief runs the track once without braking for turns or closeness.
		AI_PatrolMovement patrol = MovementBase.CreatePatrol();
		patrol.horizontalOffset = 0.0f;
		patrol.runDistanceThreshold = 0.0f;
		patrol.deadzone = 2.0f;
		patrol.direction = true;
		patrol.looping = false;
		patrol.slowDownTurn = false;
		patrol.slowDownClose = false;
		patrol.SetWaypoints(RaceTrack);

		context.Opponent.SetMovement( patrol );

		context.Opponent.canMove = true;

		yield return null;

		// The timer starts ticking only here, after the patrol is assigned, and then the countdown
		// callback runs.
		tickTimer = true;
		act();
	}

	bool recoveredItem = false;

	public override void UpdateExtension () {
		// This distance is computed every frame but only used for the catch button while the item
		// is not yet recovered.
		float distance = Vector3.Distance(context.Player.transform.position, context.Opponent.transform.position);

		if (tickTimer) {
			timer -= Time.deltaTime;
		}

		InputController.SetRaceTime(timer);
		// A timeout ends the mission with Win still false, as set in PreEntry.
		if (timer <= 0.0f) {
			Exit();
		}

		if (!recoveredItem) {
			//check for distance to catch thing here
			InputController.MainButtonType buttonType =
				distance < minimumDistance ? InputController.MainButtonType.CATCH : InputController.MainButtonType.JUMP;
			InputController.instance.ChangeMainButton(buttonType);

			//check for capture of opponent here
			if (Input.GetKeyDown(KeyCode.L))
				InputController.instance.Catch();

			// The flag is cleared right after use, so the takedown starts only once per catch, and
			// the button reverts to jump.
			if (context.Player.catchBaddie) {
				CaptureTheif();
				context.Player.catchBaddie = false;
				InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
			}
		}

		if (Victim && recoveredItem) {
			//TAKE ITEM BACK TO PERSON
			float dist = Vector3.Distance (context.Player.transform.position, Victim.transform.position);
			// recoveredItem is reset before Exit, so this block cannot fire again on a later
			// frame.
			if (dist < minimumDistance && recoveredItem) {
				context.Win = true;
				recoveredItem = false;
				SocialWrapper.instance.GrantAchievement (GPGSIds.achievement_catch_the_purse_snatcher);
				Exit ();
			}
		} else if (!Victim && recoveredItem) {
			context.Win = true;
			SocialWrapper.instance.GrantAchievement (GPGSIds.achievement_catch_the_purse_snatcher);
			Exit ();
		}
	}

	private void CaptureTheif() {
		AttackThief(context.Opponent, context.Player);
		if (Victim) {
			Victim.gameObject.SetActive (true);
		}
	}

	public void AttackThief(Entity Opponent, Entity Player) {
		Player.canMove = false;
		Opponent.canMove = false;

		if (!Player.anim.GetBool("Sitting")) {
			context.StartCoroutine(Attack(Opponent, Player));
		}
	}

	IEnumerator Attack(Entity Opponent, Entity Player) {
		// The thief is snapped onto the player for one frame, then shifted 24 units forward and 1
		// unit right along the player's axes.
		Opponent.transform.position = Player.transform.position;
		Opponent.transform.rotation = Player.transform.rotation;

		yield return null;

		Opponent.transform.position += Player.transform.forward * 24.0f + Player.transform.right * 1.0f;

		Opponent.anim.SetBool("TakeDownArm", true);
		Player.anim.SetBool("AttackArm", true);


		// Both takedown flags stay on for 2.3 s and are then cleared. The item moves to the
		// player's hand 0.125 s later.
		yield return new WaitForSeconds(2.3f);

		Opponent.anim.SetBool("TakeDownArm", false);
		Player.anim.SetBool("AttackArm", false);

		yield return new WaitForSeconds(0.125f);
		ResocketItem(context.Player.HandSocket);
		Player.anim.SetTrigger("ResetAnimations");

		// The player ends 26 units forward and 8 right of its start, beyond the thief's
		// 24-forward, 1-right spot, and is then rotated to look back toward the thief.
		Vector3 newPos = Player.transform.position + Player.transform.forward * 26.0f + Player.transform.right * 8.0f;

		Player.transform.position = newPos;

		Vector3 AB = Opponent.transform.position - Player.transform.position;
		Player.transform.rotation = Quaternion.LookRotation(AB.normalized);

		Player.canMove = true;
		Player.walking = false;
		Player.running = false;
		Player.reverse = false;
		// Setting this lets UpdateExtension move from the catch logic to the return-to-victim
		// check, or to an immediate win when there is no victim.
		recoveredItem = true;
		if (Victim)
			ObjectiveArrow.SetTarget(Victim.transform);
	}

	/*
	 * 
	 * Exit Callbacks
	 * 
	 */

	public override void Exit() { Exit(true); }
	public override void Exit(bool fade) {
		if (exited != true) {
			print ("Exiting");
			base.ExitToState (context.state, fade);
		}
	}

	public override void ExitToState(MissionState state, bool fade) {
		GMRewrite.canChangeControl = false;
		context.Player.canMove = false;

		ObjectiveArrow.SetTarget(null);	

		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1.0f);
		InputController.SetRaceTime(-1.0f);
		
		context.state = state;
		// The item reset, the victim's move to VictimEnd and its wander setup all happen under the
		// black fade, before the next state's Entry.
		Fader.instance.Fade(Color.black, 1.0f, false, () => {
			ResetChaseItems();
			if (Victim) {
				Victim.transform.position = VictimEnd.position;
				Victim.transform.forward = VictimEnd.forward;

				AI_WanderMovement wander = MovementBase.CreateWander();
				wander.SetWaypoint(VictimEnd);
				Victim.SetMovement(wander);
			}

			context.state.Entry();
		});
	}

	private void ResetChaseItems() {
		if (Victim) {
			ResocketItem(Victim.HandSocket);
			Victim.anim.SetBool("PurseStolen", false);
			Victim.anim.SetTrigger("ResetAnimations");
		}
		context.Opponent.anim.SetTrigger("ResetAnimations");
	}

	private void ResocketItem(Transform t) {
		context.StolenItem.transform.SetParent(t, false);
	}



	/*
	 * 
	 * OnTrigger Callbacks
	 * 
	 */

	public override void OnTriggerEnter(Collider col) {
	}
}
