/*
 * Runs a chase mission. PreEntry prepares the scene: it locks control switching, attaches the
 * blast cone to the player, resets obstacles, hides extra objects after recording their state and
 * lowers the music. Entry sets the camera and starts a head start, after which a dialogue hands
 * control to the player on a track spline while the opponent patrols toward the player. Each frame
 * UpdateExtension checks the finish line and changes the opponent's speed with distance. Winning
 * plays a cutscene that ends in Exit, and ExitToState undoes the setup using the values saved in
 * PreEntry and Entry.
 */
using UnityEngine;
using System.Collections;

public class Mission_08_Extension : MissionExtension {
	public Transform WinExit;
	public Transform LoseExit;
	public BezierSpline track;
	public Collider FinishLine;
	public BezierSpline CutscenePath;
	public M8_ObstacleTrigger firstCar;
	[Header("Extra shit")]
	public Blast BlastCone;
	/// <summary>
	/// The opponent's max speed, read once the dialogue ends; all the distance-based speeds are
	/// built from it.
	/// </summary>
	float initialSpeed;
	 
	M8TrackMovement trackMovement;
	public float playerInnerLimit = 5f;
	public float playerOuterLimit = 30f;
	public float tooFarThreshold = 245f;
	public float additionalSpeed = 5f;
	public M8_ObstacleTrigger[] obstacles = new M8_ObstacleTrigger[0];
	/// <summary>
	/// Filled in PreEntry with one entry per AdditionalDisables item and read by index in
	/// ExitToState.
	/// </summary>
	bool[] wasActive = new bool[0];
	public GameObject[] AdditionalDisables = new GameObject[0];
	/// <summary>
	/// The control method that was in use at Entry, restored in ExitToState.
	/// </summary>
	int movementMode = -1;
	/// <summary>
	/// The first leg of the cutscene advances at twice 1 / travelTime, so it takes 3.5 seconds with
	/// the value 7.
	/// </summary>
	float travelTime = 7f;

	public override void PreEntry() {
		base.PreEntry();
		GMRewrite.canChangeControl = false;
		ReparentBlastCone(true);
		firstCar.Reset();
		ResetObstacles();
		context.Opponent.canMove = true;
		wasActive = new bool[AdditionalDisables.Length];
		for (int i = 0; i < AdditionalDisables.Length; i++) {
			wasActive[i] = AdditionalDisables[i].gameObject.activeSelf;
			AdditionalDisables[i].gameObject.SetActive(false);
		}
		FinishLine.gameObject.SetActive(true);
	   AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);

		MinimapOpponentIcon.SetIconColor(MinimapOpponentIcon.instance.Friendly);
	}

	/// <summary>
	/// When attached, the cone is placed one unit above and one unit in front of the player, facing
	/// back toward the player. When detached, it goes under the mission object at the world origin.
	/// </summary>
	void ReparentBlastCone(bool shouldParent) {
		if (shouldParent) {
			BlastCone.transform.position = Vector3.zero;
			BlastCone.transform.SetParent(context.Player.transform, false);
			Vector3 f = context.Player.transform.forward;
			BlastCone.transform.position = context.Player.transform.position + Vector3.up + f;
			BlastCone.transform.rotation = Quaternion.LookRotation(-f, Vector3.up);
		} else {
			BlastCone.transform.SetParent(context.transform, false);
			BlastCone.transform.position = Vector3.zero;
		}
	}
	public override void Entry() {
		movementMode = GMRewrite._controlMethod;
		CameraRewrite.instance.SetMovementMode(new FollowCameraMode());
		CameraRewrite.instance.distanceUp = 7f;
		CameraRewrite.instance.cameraMaxDistance = 20f;
		// A mask of zero turns off camera collision for the chase; ExitToState sets it back.
		CameraRewrite.instance.collidesWith = 0;
		EntryHeadStart();
	}
	void EntryHeadStart() {
		StartCoroutine(headStart());
	}
	/// <summary>
	/// The first car starts straight away, and after 3 seconds the dialogue runs. Player control,
	/// track movement and the opponent's chase are all set up only in the dialogue's callback.
	/// </summary>
	IEnumerator headStart() {
		
		firstCar.Activate();
		yield return new WaitForSeconds(3f);
		DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () => {
			GMRewrite.canChangeControl = true;
			context.Player.canMove = true;
			trackMovement = new M8TrackMovement(track);
			context.Player.SetMovement(trackMovement);
			AI_PatrolMovement patrol = MovementBase.CreatePatrol();
			patrol.runDistanceThreshold = 0f;
			patrol.horizontalOffset = 0f;
			patrol.deadzone = 0f;
			patrol.baseWaitTime = 0f;
			patrol.slowDownThreshold = 0f;
			// Re-targeting the player on each arrival keeps the opponent chasing.
			patrol.actionOnPoint.AddListener(() => {
				patrol.SetWaypoint(context.Player.transform);
			});
			patrol.SetWaypoint(context.Player.transform);
			context.Opponent.SetMovement(patrol);
			context.Opponent.Speed = Stat.Copy(context.Player.Speed);
			initialSpeed = context.Opponent.Speed.maxValue;
			AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0f);
			AudMgr.PlayBGM(context.MissionSong);
		});
	}

	public override void UpdateExtension() {
		// Win is set before PlayCutscene so that ExitToState later picks WinExit.
		if(FinishLine.bounds.Intersects(context.Player.ccont.bounds)) {
			FinishLine.gameObject.SetActive(false);
			context.Win = true;
			PlayCutscene();
		}
		// Used only past the outer limit.
		float runMultiplier = context.Player.running ? 1f : 0.5f;
		float distance = Vector3.Distance(context.Opponent.transform.position, context.Player.transform.position);

		// An opponent that has fallen too far behind is moved to half the outer limit behind the
		// player (15 units with the defaults), facing the same way. The speed code below still
		// uses the distance measured before the move.
		if(distance > tooFarThreshold) {
			context.Opponent.transform.position = context.Player.transform.position - context.Player.transform.forward * playerOuterLimit / 2f;
			context.Opponent.transform.forward = context.Player.transform.forward;
		}
		if (distance < playerInnerLimit) {
			context.Opponent.Speed.SetBaseValue(0);
		} else if (playerInnerLimit < distance && distance < playerOuterLimit) {
			// With inner 5 and outer 30, a distance of 17.5 gives lerp 0.5, so speed is
			// initialSpeed + 2.5; the bonus grows with the distance up to the full bonus at the
			// outer limit. Beyond it a walking player halves the base speed but the full bonus is
			// added.
			float lerp = Mathf.Clamp(distance - playerInnerLimit, 0f, playerOuterLimit - playerInnerLimit) / (playerOuterLimit - playerInnerLimit);
			context.Opponent.Speed.SetBaseValue(initialSpeed + additionalSpeed * lerp);
		} else {
			context.Opponent.Speed.SetBaseValue(initialSpeed * runMultiplier + additionalSpeed);
		}
	}

	/// <summary>
	/// Locks input and fades to black. While the screen is black it stops the opponent and places
	/// it at the start of the cutscene path, then fades back in and starts the cutscene.
	/// </summary>
	public void PlayCutscene() {
		GMRewrite.canChangeControl = false;
		context.Player.canMove = false;
		Fader.instance.Fade(Color.black, 0.5f, false, () => {
			context.Opponent.SetMovement(MovementBase.CreateIdle());
			context.Opponent.Speed.currentValue = 0f;
			context.Opponent.transform.position = CutscenePath.GetPoint(0f);
			context.Opponent.transform.rotation = Quaternion.LookRotation(CutscenePath.GetDirection(0f));
			Fader.instance.Fade(Color.black, 0.5f, true, () => {
				StartCoroutine(cutscene());
			});
		});
	}

	IEnumerator cutscene() {
		float time = 0f;
		while (time < 1f) {
			// Stepping along the path with a time above 1 is clamped to its end by GetPoint.
			time += (Time.deltaTime / travelTime) * 2f;
			context.Opponent.anim.SetFloat("Speed", 2f);
			context.Opponent.transform.position = CutscenePath.GetPoint(time);
			context.Opponent.transform.rotation = Quaternion.LookRotation(CutscenePath.GetDirection(time));
			yield return null;
		}
		context.Opponent.transform.position = CutscenePath.GetPoint(1f);
		context.Opponent.transform.rotation = Quaternion.LookRotation(CutscenePath.GetDirection(1f));

		time = 0f;
		while (time < 1f) {
			// Waits about 1.12 s, holds ThrowUnderhand for about 0.72 s, then waits about 0.51 s
			// before exiting.
			time += Time.deltaTime / 1.121312f;
			yield return null;
		}

		context.Opponent.anim.SetBool("ThrowUnderhand", true);

		time = 0f;

		while (time < 1f) {
			time += Time.deltaTime / 0.721312f;
			yield return null;
		}

		context.Opponent.anim.SetBool("ThrowUnderhand", false);

		time = 0f;

		while (time < 1f) {
			time += Time.deltaTime / 0.5123123f;
			yield return null;
		}

		Exit();
		yield return null;
	}

	public override void Exit() {
		Exit(true);
	}
	public override void Exit(bool fade) {
		// The exited flag keeps the exit from running twice.
		if (!exited) {
			print("Exiting");
			base.ExitToState(context.state, fade);
		}
		
	}
	public override void ExitToState(MissionState state, bool fade) {
		ReparentBlastCone(false);

		// Sets back a mask with one bit for each named layer, so layers 8 and 9 would give 256 |
		// 512.
		CameraRewrite.instance.collidesWith = (1 << LayerMask.NameToLayer("CameraCollider")) | (1 << LayerMask.NameToLayer("Terrain"));
		context.PlayerEnd = context.Win? WinExit:LoseExit;
		GMRewrite.canChangeControl = true;
		// The flag is raised only around this call, and control switching is locked again right
		// after.
		GMRewrite.ChangeControlMethod(movementMode);
		GMRewrite.canChangeControl = false;
		context.Player.canMove = false;
		context.Opponent.canMove = false;
		for (int i = 0; i < AdditionalDisables.Length; i++) {
			// Relies on wasActive having been filled in PreEntry for the same array.
			AdditionalDisables[i].gameObject.SetActive(wasActive[i]);
		}
		CityPopulationManager[] all = CityPopManTracker.instance.GetAll();
		for (int i = 0; i < all.Length; i++) {
			all[i].canSpawn = true;
		}
		CameraRewrite.instance.distanceUp = 1f;
		CameraRewrite.instance.cameraMaxDistance = 10f;
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);
		// The new state is stored before it is entered. With fade, Entry and the opponent's
		// reactivation wait for the fade callback.
		context.state = state;
		if (fade) {
			Fader.instance.Fade(Color.black, 1f, false, () => {
				context.Opponent.gameObject.SetActive(true);
				context.Player.canMove = true;
				context.state.Entry();
			});
		} else {
			context.Opponent.gameObject.SetActive(true);
			context.Player.canMove = true;
			context.state.Entry();
		}
		// Sets the minimap icon back from the friendly colour chosen in PreEntry.
		MinimapOpponentIcon.SetIconColor(MinimapOpponentIcon.instance.Opponent);

	}

	public override void OnTriggerEnter(Collider col) {
		
	}
	public void ResetObstacles() {
		for (int i = 0; i < obstacles.Length; i++) {
			// Empty or destroyed slots are skipped through Unity's object bool check.
			if (obstacles[i]) {
				obstacles[i].Reset();
			}
		}
	}
	public override Transform GetWinExit {
		get {
			return WinExit;
		}
	}
}
