/*
 * Runs a timed chase mission in which the player must catch an opponent who runs a looping patrol
 * around a race track. PreEntry freezes the player, scales the opponent's speed and agility by the
 * mission difficulty and starts the timer. Entry starts the tag animation and a countdown whose
 * callback hands control to the player. UpdateExtension counts the timer down and swaps the main
 * button between CATCH and JUMP. A catch runs the Attack coroutine, which sets recoveredItem, and
 * the next update marks the win and exits. ExitToState puts the opponent back into its idle
 * tagging pose for the next attempt.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GraffitiExtension : MissionExtension {
	public float opponentDeadZone = 1f;
	public float minimumDistance = 10f;
	/// <summary>
	/// Parent transform whose children TagAnim hands to the patrol as waypoints.
	/// </summary>
	public Transform RaceTrack;
	/// <summary>
	/// Seconds left in the chase. It is reset to context.MissionTime in each PreEntry and reduced
	/// by Time.deltaTime every update.
	/// </summary>
	protected float timer;
	/// <summary>
	/// Set only at the end of the Attack coroutine. The update that sees it true grants the
	/// achievement, sets the win and exits.
	/// </summary>
	protected bool recoveredItem;

	public GraffitiExtension(MissionState state) : this(state.context) { }
	public GraffitiExtension(MissionContext context) {
		this.context = context;
	}

	public override void PreEntry() {
		base.PreEntry();
		// Control switching and player movement stay locked until the countdown callback in Entry
		// releases them.
		GMRewrite.canChangeControl = false;
		context.Opponent.anim.SetBool("Tagging", true);
		recoveredItem = false;
		timer = context.MissionTime;
		context.Player.canMove = false;
		context.Opponent.canMove = true;
		context.Opponent.Agility.SetMultiplier(context.MissionDifficultyMultiplier);
		context.Opponent.Speed.SetMultiplier(context.MissionDifficultyMultiplier);
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
	}

	public override void Entry(){
		context.gizmoColor = Color.blue;

		// Runs on context because this extension starts no coroutines of its own here.
		context.StartCoroutine(TagAnim(context.Opponent, RaceTrack));
		context.Opponent.aud.enabled = false;
		InputController.SetRaceTime(context.MissionTime);
		// The delegate runs only when the countdown finishes, so the player cannot move, switch
		// control or see the objective arrow before then.
		CenterScreenText.instance.Countdown(delegate {
			GMRewrite.canChangeControl = true;
			ObjectiveArrow.SetTarget(context.Opponent.transform);
			context.Player.canMove = true;
			AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
			AudMgr.PlayBGM(context.MissionSong);
		});
	}

	protected IEnumerator TagAnim(Entity opponent, Transform track) {
		// Gives the tagging animation about 1.333 seconds to play before the opponent starts
		// running.
		yield return new WaitForSeconds(1.333f);
		opponent.anim.SetBool("Tagging", false);
		AI_PatrolMovement patrol = MovementBase.CreatePatrol();
		// The zero wait, offset and run threshold keep the opponent moving along the track without
		// pausing. Looping makes it repeat the circuit until the timer runs out or it is caught.
		patrol.baseWaitTime = 0f;
		patrol.horizontalOffset = 0f;
		patrol.runDistanceThreshold = 0f;
		patrol.deadzone = opponentDeadZone;
		patrol.direction = true;
		patrol.looping = true;
		patrol.SetWaypoints(track);
		opponent.SetMovement(patrol);
	}

	public override void UpdateExtension() {
		// Distance is measured every frame; within minimumDistance the main button becomes the
		// tackle (CATCH) action, otherwise JUMP.
		float distance = Vector3.Distance(context.Player.transform.position, context.Opponent.transform.position);
		timer -= Time.deltaTime;
		InputController.SetRaceTime(timer);

		// Running out of time exits without setting context.Win, so the attempt counts as a loss.
		if (timer <= 0) {
			Exit();
		}

		if (!recoveredItem) {
			InputController.MainButtonType mainButtonType = distance < minimumDistance ? InputController.MainButtonType.CATCH : InputController.MainButtonType.JUMP;
			InputController.instance.ChangeMainButton(mainButtonType);
			// catchBaddie is cleared right after use so a single tackle input starts only one
			// capture.
			if (context.Player.catchBaddie) {
				CaptureTheif();
				context.Player.catchBaddie = false;
				InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
			}
		}

		if (recoveredItem) {
			SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_CAUGHT");
			context.Win = true;
			Exit();
		}
	}

	void CaptureTheif() {
		AttackThief(context.Opponent, context.Player);
	}

	/// <summary>
	/// Both entities are frozen even if the player is sitting and no attack plays.
	/// </summary>
	protected void AttackThief(Entity Opponent, Entity Player) {
		Player.canMove = false;
		Opponent.canMove = false;
		if (!Player.anim.GetBool("Sitting"))
			context.StartCoroutine(Attack(Opponent, Player));
	}

	IEnumerator Attack(Entity Opponent, Entity Player) {
		// The opponent is first snapped onto the player's pose. A frame later it is moved 23 units
		// along the player's forward and 1 unit to the right, so the take-down animation lines up
		// in front of the player.
		Opponent.transform.position = Player.transform.position;
		Opponent.transform.rotation = Player.transform.rotation;
		yield return null;
		Opponent.transform.position += Player.transform.forward * 23f + Player.transform.right * 1f;
		Opponent.anim.SetBool("TakeDownLeg", true);
		Player.anim.SetBool("AttackLeg", true);
		yield return new WaitForSeconds(2.3f);
		Opponent.anim.SetBool("TakeDownLeg", false);
		Player.anim.SetBool("AttackLeg", false);
		yield return new WaitForSeconds(0.125f);
		Player.anim.SetTrigger("ResetAnimations");
		// The player then jumps 16 units forward, which leaves the opponent at about 7 units ahead
		// and 1 unit right of them. The player is turned to face the opponent before movement
		// returns.
		Vector3 newPos = Player.transform.position + Player.transform.forward * 16;
		Player.transform.position = newPos;
		Vector3 AB = Opponent.transform.position - Player.transform.position;
		Player.transform.rotation = Quaternion.LookRotation(AB.normalized);
		Player.canMove = true;
		recoveredItem = true;
	}

	public override void Exit() {
		Exit(true);
	}

	public override void Exit(bool fade) {
		// Routes the exit through the base class, using the current context state as the target.
		base.ExitToState(context.state, fade);
	}
	public override void ExitToState(MissionState state, bool fade) {
		GMRewrite.canChangeControl = false;
		context.Player.canMove = false;
		ObjectiveArrow.SetTarget(null);
		InputController.SetRaceTime(-1);
		context.state = state;
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
		// The reset runs after the one-second black fade, or at once when fade is false, so the
		// scene changes while the screen is hidden.
		System.Action callback = delegate {
			ResetChaseItems(context.Opponent);
			context.state.Entry();
			context.Opponent.SetMovement(MovementBase.CreateIdle());
			context.Opponent.anim.SetBool("Tagging", true);
			context.Opponent.aud.enabled = true;
		};
		print(fade);
		if (fade) {
			Fader.instance.Fade(Color.black, 1f, false, callback);
		} else {
			callback();
		}
	}

	protected void ResetChaseItems(Entity opponent) {
		opponent.anim.SetTrigger("ResetAnimations");
	}

	void ResocketItem(Transform t) {
		context.StolenItem.transform.SetParent(t);
		context.StolenItem.transform.position = t.position;
		context.StolenItem.transform.rotation = t.rotation;
	}

	public override void OnTriggerEnter(Collider col) {
	}
}
