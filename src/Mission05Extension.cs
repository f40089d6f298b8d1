/*
 * Runs a timed top-down mission. Entry switches the camera and controls to top-down and opens two
 * doors, then starts a countdown after a fade and the opening dialogue. UpdateExtension runs each
 * frame: it points the sniff target at sniffTargets[bombComplete], lets the fifth target be
 * carried to a placement point, escorts a boy entity to a safe zone, and, once a security detector
 * trips, closes the doors and lets wires damage an opponent. Detector flags are cleared as they
 * are handled, so each event fires once. At zero the mission detonates and exits, and ExitToState
 * restores camera, controls and mission objects when its fade finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DoozyUI;

public class Mission05Extension : MissionExtension
{
	/// <summary>
	/// Door pose in local space; this code slides doors[0] along z and doors[1] along x, between
	/// openValue and closedValue.
	/// </summary>
	[System.Serializable]
	public class M05_Door
	{
		public Transform trans;
		public int axisIndex;
		public float closedValue;
		public float openValue;
	}

	/// <summary>
	/// Indexed by bombComplete for the current sniff target and read directly at index 4, so it
	/// needs at least five entries.
	/// </summary>
	public List<Transform> sniffTargets = new List<Transform>();
	int initialControlMethod = -1;

	public bool isolateFromTilt = false;
	/// <summary>
	/// Set by PreEntry when tilt control is swapped for pad, so ExitToState switches back to tilt
	/// instead of the previous method.
	/// </summary>
	bool tiltIsolated = false;

	public int bombComplete = 0;
	int bombNumber;

	/// <summary>
	/// timer counts down from startTime once the opening dialogue ends; placing the bomb resets it
	/// to 5 seconds.
	/// </summary>
	public float startTime = 300f, timer = 100f;
	public float topdownCameraDistance, topdownSniffMoveRate;
	/// <summary>
	/// Camera height and sniff rate captured in Entry and written back in ExitToState's fade
	/// callback.
	/// </summary>
	float storedCamDistanceUp, storedSniffMoveRate;

	public float enhancedGravity;

	public GameObject InteractMenu;
	public GameObject woodBeams;

    public Entity boy;
	public Transform boyStart;
	public Transform boyEnd;

	public GameObject controlTray, bombUI, bombPlacementPoint;
	public GameObject blastZone;

	public PlayerDetector debrisDetector, securityDetector, endgameDetector;
	public TagDetector safeZone;

	public GameObject[] wires;

	public M05_Door[] doors;

	public GameObject enemyIndicatorNorthwest, enemyIndicatorSoutheast, enemyIndicatorNortheast, enemyIndicatorSouthwest;

	public GameObject[] bombIndicators;

	/// <summary>
	/// opponentAttackCount counts close approaches within 15 units; opponentHitCount counts wire
	/// hits, and three hits end the lockdown.
	/// </summary>
	int opponentHitCount = 0, opponentAttackCount = 0;

	public Transform Bomb4_StartingPoint;
	public Transform boyWaypoint, OpponentWaypoint, PlayerWaypoint;

	public ParticleSystem opponentSmoke, opponentExplosions;
	public List<ParticleSystem> explosions;

	/// <summary>
	/// leading, returning and followComplete track the boy escort; lockdown is set by the security
	/// detector and cleared by the third opponent hit.
	/// </summary>
	bool countdownStart = false, leading = false, returning = false, followComplete = false, lockdown = false;
	bool opponentAttacking = false, zappedOnce = false;

	public Mission05Extension(MissionState state) : this(state.context)
	{}

	public Mission05Extension(MissionContext context)
	{
		this.context = context;
	}

	static int CHLOE_ID = 4;

	public override void PreEntry()
	{
		if(isolateFromTilt && GMRewrite._controlMethod == (int)CMRewrite.TILT)
		{
			tiltIsolated = true;

            GMRewrite.ChangeControlMethod((int)CMRewrite.PAD);
			InputController.instance.TogglePadTiltUI(true);
		}
	}

	public override void Entry()
	{
		InteractMenu.SetActive(false);

		context.Player.movement = context.RestoreMovement();
		GMRewrite.canChangeControl = true;

		storedCamDistanceUp = CameraRewrite.instance.distanceUp;
		CameraRewrite.instance.distanceUp = topdownCameraDistance;
		CameraRewrite.instance.GetComponent<Camera>().orthographicSize = 15f;
		storedSniffMoveRate = GMRewrite.currentCharacter.GetComponent<PlayerController>().sniffMoveRate;
		GMRewrite.currentCharacter.GetComponent<PlayerController>().sniffMoveRate = topdownSniffMoveRate;
        GMRewrite.ChangeControlMethod((int)CMRewrite.TOP);
		InputController.instance.DigButton.interactable = false;
		foreach (GameObject go in wires) {
			go.SetActive(true);
		}
		debrisDetector.gameObject.SetActive(true);
		endgameDetector.gameObject.SetActive(true);
		securityDetector.gameObject.SetActive(true);
		safeZone.gameObject.SetActive(true);
		boy.gameObject.SetActive(true);
		boy.GetComponent<CapsuleCollider>().radius = 10;
		// Doors start open: door 0 at openValue on z, door 1 at openValue on x.
		doors[0].trans.localPosition = new Vector3(doors[0].trans.localPosition.x, doors[0].trans.localPosition.y, doors[0].openValue);
		doors[1].trans.localPosition = new Vector3(doors[1].openValue, doors[1].trans.localPosition.y, doors[1].trans.localPosition.z);


		// Indicators, timer and movement start only after the fade and dialogue 0 finish, so the
		// countdown ignores time spent there; bombIndicators needs at least five entries.
		Fader.instance.Fade(Color.black, 1f, true, () => 
			{
				DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () =>
					{
						for (int i = 0; i < 5; i++) {
							bombIndicators[i].SetActive(true);
						}
						timer = startTime;

						countdownStart = true;
						GMRewrite.currentCharacter.canMove = true;
					});
			});
	}

	public override void UpdateExtension()
	{
		if(countdownStart)
		{
			timer -= Time.deltaTime;

			// At zero, each remaining explosion's parent is shown and emits 20 particles;
			// countdownStart is cleared so this branch runs once, and Detonation exits after 2
			// seconds.
			if(timer <= 0)
			{
				for (int i = 0; i < explosions.Count; i++) {
					explosions[i].transform.parent.gameObject.SetActive(true);
					explosions[i].Emit (20);
				}
				countdownStart = false;
				bombIndicators [4].SetActive (false);
				StartCoroutine (Detonation ());
			}
			else
			{
				// Example: timer 125.4 shows 2:05.
				ConvertSecondsToMinutes(0, timer);
			}
		}

		// Reassigned every frame, so raising bombComplete moves the sniff target at once;
		// bombComplete must stay below sniffTargets.Count.
		GMRewrite.currentCharacter.GetComponent<PlayerController>().sniffTarget = sniffTargets[bombComplete];

		// Each detector is disabled and its flag reset so its dialogue shows only once.
		if(debrisDetector.detected)
		{
			debrisDetector.gameObject.SetActive(false);
			debrisDetector.detected = false;
			DialogueComic.instance.DisplayDialogue(context.dialogue, 10, () =>
				{});
		}

		if(endgameDetector.detected)
		{
			endgameDetector.gameObject.SetActive(false);
			endgameDetector.detected = false;
			DialogueComic.instance.DisplayDialogue(context.dialogue, 33, () =>
				{});
		}

		// Beam colliders are off while the character's Laying animator bool is set, so they don't
		// block it then.
		foreach ( BoxCollider box in woodBeams.GetComponentsInChildren<BoxCollider>() )
        {
            box.enabled = !GMRewrite.currentCharacter.anim.GetBool("Laying");
        }
			

		// Opponent child 2 is hidden while the player rolls.
		context.Opponent.transform.GetChild(2).gameObject.SetActive(!((context.Player as PlayerController).rolling));

		// At the last bomb, digging is allowed only while its detector sees the player.
		if (bombComplete == 4) {
			InputController.instance.DigButton.interactable = sniffTargets[4].GetComponent<PlayerDetector> ().detected;
		}

		// Pick-up: once bomb 4 is visible and touched, its collider and flag are cleared so it is
		// not picked up again, and it is parented to the hand socket with a fixed offset; the
		// placement point then activates.
		if (sniffTargets [4].GetComponent<MeshRenderer> ().enabled && sniffTargets [4].GetComponent<PlayerDetector> ().detected) {
			sniffTargets [4].GetComponent<Collider> ().enabled = false;
			sniffTargets [4].GetComponent<PlayerDetector> ().detected = false;
			sniffTargets [4].transform.SetParent (GMRewrite.currentCharacter.HandSocket);
			sniffTargets [4].transform.localPosition = new Vector3 (0.0f, -1f, 0.0f);
			sniffTargets [4].transform.localEulerAngles = new Vector3 (0, 0f, 270f);
			bombPlacementPoint.SetActive (true);
		}

		// A hand socket holding one child counts as carrying the bomb; reparenting it to the
		// placement point empties the socket, so this runs once. The dialogue callback sets a
		// 5-second fuse, enables the blast zone, and swaps the first explosion for the blast
		// zone's particles.
		if(GMRewrite.currentCharacter.HandSocket.childCount == 1 && bombPlacementPoint.GetComponent<PlayerDetector>().detected)
		{
			sniffTargets[4].transform.SetParent(bombPlacementPoint.transform);
			sniffTargets[4].transform.localPosition = Vector3.zero;
			DialogueComic.instance.DisplayDialogue(context.dialogue, 39, () =>
				{
					timer = 5f;
					blastZone.GetComponent<BoxCollider>().enabled = true;
					explosions.RemoveAt(0);
					explosions.Add(blastZone.GetComponent<ParticleSystem>());
				});
		}

		// Win is set whenever the blast zone's detector does not see the player; ExitToState sets
		// that flag back to true.
		if(!blastZone.GetComponent<PlayerDetector>().detected)
		{
			context.Win = true;
		}

		// Escort: first contact with the boy sets leading and shows dialogue 12. While in contact
		// and leading, the boy's trigger radius grows to 50 and barking sends the boy patrolling
		// to the player's position. Losing contact while leading shows dialogue 15, whose callback
		// shrinks the radius by 5%, walks the player back to the boy and sets returning.
		if(!followComplete)
		{
			if(boy.GetComponent<PlayerDetector>().detected)
			{
				print ("barking " + GMRewrite.currentCharacter.anim.GetBool ("Barking"));
				if(leading)
				{
					boy.GetComponent<CapsuleCollider>().radius = 50f;
					returning = false;
					GMRewrite.currentCharacter.SetMovement(new TopStickMovement());
					if ((GMRewrite.currentCharacter as PlayerController).barking) {
						boyWaypoint.position = GMRewrite.currentCharacter.transform.position;
						AI_PatrolMovement mv = new AI_PatrolMovement();
						mv.horizontalOffset = 0.0f;
						mv.runDistanceThreshold = 100;
						mv.deadzone = 5;
						mv.direction = true;
						mv.looping = false;
						mv.SetWaypoint(boyWaypoint);
						boy.SetMovement (mv);
					}
				}
				else
				{
					leading = true;
					DialogueComic.instance.DisplayDialogue(context.dialogue, 12, () =>
						{});
				}
			}
			else
			{
				if(leading)
				{
					if(!returning)
					{
						DialogueComic.instance.DisplayDialogue(context.dialogue, 15, () =>
							{
								boy.GetComponent<CapsuleCollider>().radius *= 0.95f;
								PlayerWaypoint.position = boy.transform.position;
								AI_PatrolMovement mv = new AI_PatrolMovement();
								mv.runDistanceThreshold = 100;
								mv.deadzone = 10;
								mv.direction = true;
								mv.looping = false;
								mv.SetWaypoint(PlayerWaypoint);
								GMRewrite.currentCharacter.SetMovement(mv);
								returning = true;
							});
					}
				}
				else
				{
					GMRewrite.currentCharacter.SetMovement(MovementBase.CreateTopStick());
				}
			}

			// Reaching the safe zone ends the escort and restores radius 10.
			if(safeZone.detected)
			{
				safeZone.gameObject.SetActive(false);
				safeZone.detected = false;
				followComplete = true;
				leading = false;
				boy.GetComponent<CapsuleCollider>().radius = 10f;
				DialogueComic.instance.DisplayDialogue(context.dialogue, 31, () =>
					{});
			}
		}

		// Tripping security starts the lockdown and activates the opponent.
		if(securityDetector.detected)
		{
			lockdown = true;

			securityDetector.gameObject.SetActive(false);
			securityDetector.detected = false;

			context.Opponent.gameObject.SetActive(true);

			DialogueComic.instance.DisplayDialogue(context.dialogue, 16, () =>
				{});
		}

		// Lockdown forces the escort off every frame and keeps the boy's trigger radius at 0.1.
		if(lockdown)
		{
			boy.GetComponent<CapsuleCollider>().radius = 0.1f;
			leading = false;
			followComplete = true;

			GMRewrite.currentCharacter.SetMovement(MovementBase.CreateTopStick());

			// Doors close at 30 units per second: door 0 rises in z while at or below closedValue,
			// door 1 falls in x while at or above it; the else branch moves them back toward
			// openValue.
			if (doors[0].trans.localPosition.z <= doors [0].closedValue) {
				Vector3 pos = doors[0].trans.localPosition + (Vector3.forward * 30 * Time.deltaTime);
				doors [0].trans.localPosition = pos;
			}

			if (doors[1].trans.localPosition.x >= doors [1].closedValue) {
				Vector3 pos = doors[1].trans.localPosition + (Vector3.left * 30 * Time.deltaTime);
				doors [1].trans.localPosition = pos;
			}

			// Viewport coordinates run from 0 to 1 across the screen. Example: an opponent at
			// (-0.2, 0.5) is left of view, so Northwest and Southwest both show; at (-0.2, 1.3)
			// only Northwest shows; on screen all four stay off.
			float screenWidthX = CameraRewrite.instance.GetCamera.WorldToViewportPoint(context.Opponent.transform.position).x;
			float screenHeightY = CameraRewrite.instance.GetCamera.WorldToViewportPoint(context.Opponent.transform.position).y;

			enemyIndicatorNorthwest.SetActive(screenWidthX < 1 && screenHeightY > 0 && (screenHeightY > 1 || screenWidthX < 0));
			enemyIndicatorSoutheast.SetActive ( screenWidthX > 0 && screenHeightY < 1 && (screenHeightY < 0 || screenWidthX > 1) );
			enemyIndicatorNortheast.SetActive ( screenWidthX > 0 && screenHeightY > 0 && (screenHeightY > 1 || screenWidthX > 1) );
			enemyIndicatorSouthwest.SetActive ( screenWidthX < 1 && screenHeightY < 1 && (screenHeightY < 0 || screenWidthX < 0) );

			// opponentAttacking latches so each approach within 15 units counts once; moving
			// farther away resets it and re-aims OpponentWaypoint.
			if(Vector3.Distance(GMRewrite.currentCharacter.transform.position, context.Opponent.transform.position) > 15)
			{
				opponentAttacking = false;
				OpponentWaypoint.position = GMRewrite.currentCharacter.transform.position * 11.5f + (Vector3.up - context.Opponent.transform.position) * 10.5f;
			}
			else
			{
				if(!opponentAttacking)
				{
					opponentAttackCount++;
					opponentAttacking = true;
				}
			}

			// After four approaches with no hits, dialogue 24 shows once; the extra increment
			// keeps the count from equalling 4 again.
			if(opponentAttackCount == 4 && opponentHitCount < 1)
			{
				opponentAttackCount++;
				DialogueComic.instance.DisplayDialogue(context.dialogue, 24, () =>
					{});
			}

			// The patrol toward OpponentWaypoint is rebuilt every frame until three hits, after
			// which the opponent idles.
			if(opponentHitCount < 3)
			{
				AI_PatrolMovement mv = new AI_PatrolMovement();
				mv.horizontalOffset = 0.0f;
				mv.runDistanceThreshold = 100;
				mv.deadzone = 5;
				mv.direction = true;
				mv.looping = false;
				mv.SetWaypoint(OpponentWaypoint);
				context.Opponent.SetMovement(mv);
			}
			else
			{
				context.Opponent.SetMovement(new AI_IdleMovement());
			}

			// A wire touching the tagged opponent starts OpponentDamage, which disables that wire
			// so it counts once. A wire touching the player shows the zap dialogue at most once
			// (zappedOnce is shared with opponent hits) and pushes the player by (-5, 0, 5) every
			// frame of contact.
			for (int i = 0; i < wires.Length; i++) {

				if (wires [i].GetComponent<TagDetector> ().detected) {
					zappedOnce = true;
					StartCoroutine(OpponentDamage (i));
				}

				if (wires[i].GetComponent<PlayerDetector>().detected) {
					if (!zappedOnce) {
						zappedOnce = true;
						StartCoroutine (GetZapped ());
					}
					context.Player.transform.position += new Vector3(-5f, 0, 5);
				}
			}
		}
		else
		{
			if (doors[0].trans.localPosition.z >= doors [0].openValue) {
				Vector3 pos = doors[0].trans.localPosition + (Vector3.back * 30 * Time.deltaTime);
				doors [0].trans.localPosition = pos;
			}

			if (doors[1].trans.localPosition.x <= doors [1].openValue) {
				Vector3 pos = doors[1].trans.localPosition + (Vector3.right * 30 * Time.deltaTime);
				doors [1].trans.localPosition = pos;
			}
		}
	}

	public override void Exit()
	{
		ExitToState(new ResultsMissionState(context));
	}

	public override void ExitToState(MissionState state, bool fade)
	{
		if (state is InProgressState) state = new ResultsMissionState(context);
		// Sniff targets hide and bomb 4's collider is re-enabled before the fade; the full reset
		// runs in the fade callback.
		foreach (Transform t in sniffTargets)
        {
			t.gameObject.SetActive (false);
		}

		context.Player.SetMovement(new AI_IdleMovement());

		sniffTargets[4].GetComponent<Collider> ().enabled = true;
		for (int i = 1; i < 5; i++) {
			sniffTargets[i].gameObject.SetActive (false);
		}

		blastZone.GetComponent<BoxCollider>().enabled = false;
		// Keeps UpdateExtension's win check from reading an empty blast zone.
		blastZone.GetComponent<PlayerDetector>().detected = true;

		InputController.instance.RaceTimer.text = string.Empty;
		InputController.instance.DigButton.interactable = true;
		context.state = state;

		if (context.Win) {
			DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Day"));
		}
		bombComplete = 0;

		// Fades to black after a win and to white otherwise.
		Fader.instance.Fade(context.Win ? Color.black : Color.white, 1f, false, () =>
			{
				GMRewrite.currentCharacter.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().enabled = false;

                // Tilt comes back if PreEntry swapped it away; otherwise the method used before
                // the mission is restored.
                GMRewrite.ChangeControlMethod(tiltIsolated ? (int)CMRewrite.TILT : GMRewrite._previousMethod);
				tiltIsolated = false;
				GMRewrite.canChangeControl = false;

				explosions.Clear();
				// Rebuilds explosions from each target's first child particle system and hides
				// each matching bomb indicator; only target 0 stays active, and bombIndicators
				// must be at least as long as sniffTargets.
				for (int i = 0; i < sniffTargets.Count; i++) {
					sniffTargets[i].gameObject.SetActive((i == 0 ? true : false));
					sniffTargets[i].GetComponent<MeshRenderer>().enabled = false;
					sniffTargets[i].GetComponent<Collider>().enabled = true;
					explosions.Add (sniffTargets [i].transform.GetChild (0).GetComponent<ParticleSystem> ());
					bombIndicators [i].SetActive (false);
				}

				CameraRewrite.instance.distanceUp = storedCamDistanceUp;
				CameraRewrite.instance.GetComponent<Camera>().orthographicSize = 10f;
				GMRewrite.currentCharacter.GetComponent<PlayerController>().sniffMoveRate = storedSniffMoveRate;

				sniffTargets[4].SetParent (Bomb4_StartingPoint);
				sniffTargets[4].localPosition = Vector3.zero;
				sniffTargets[4].localEulerAngles = Vector3.zero;

				boy.transform.position = boyStart.transform.position;
				boy.transform.rotation = boyStart.transform.rotation;
				boy.gameObject.SetActive(false);
				boy.GetComponent<PlayerDetector>().detected = false;

				bombUI.SetActive(false);
				opponentHitCount = 0;
				opponentAttackCount = 0;
				opponentAttacking = false;
				zappedOnce = false;

				lockdown = false;
				followComplete = false;
				leading = false;
				// The next state enters only after all the resets above.
				context.state.Entry();
			});
	}

	/// <summary>
	/// Unlocks the character at CHLOE_ID, sets daytime and lets every tracked city population spawn
	/// again.
	/// </summary>
	public void OnMissionCompleted()
	{
		GMRewrite.unlockedCharacters[CHLOE_ID] = true;

		DayNightManager.SetTimeOfDay(DayNightManager.GetTimeOfDayByName("Day"));

		CityPopulationManager[] cityPops = CityPopManTracker.instance.GetAll();
		for (int i = 0; i < cityPops.Length; i++) {
			cityPops[i].canSpawn = true;
		}
	}

	IEnumerator GetZapped()
	{
		yield return new WaitForSeconds (0.5f);
		DialogueComic.instance.DisplayDialogue(context.dialogue, 27, () =>
			{});
	}

	/// <summary>
	/// The wire is disabled first so the next frame doesn't start a second hit. The opponent
	/// flashes cyan three times at 0.1 s steps, then dialogue 28, 29 or 30 plays by hit count and
	/// its callback resets the colour.
	/// </summary>
	IEnumerator OpponentDamage(int i)
	{
		wires[i].gameObject.SetActive(false);
		wires[i].GetComponent<TagDetector>().detected = false;
		opponentSmoke.Emit (20);
		context.Opponent.transform.GetChild (0).GetComponent<SkinnedMeshRenderer> ().materials[0].color = Color.cyan;
		yield return new WaitForSeconds (0.1f);
		context.Opponent.transform.GetChild (0).GetComponent<SkinnedMeshRenderer> ().materials[0].color = Color.white;
		yield return new WaitForSeconds (0.1f);
		context.Opponent.transform.GetChild (0).GetComponent<SkinnedMeshRenderer> ().materials[0].color = Color.cyan;
		yield return new WaitForSeconds (0.1f);
		context.Opponent.transform.GetChild (0).GetComponent<SkinnedMeshRenderer> ().materials[0].color = Color.white;
		yield return new WaitForSeconds (0.1f);
		context.Opponent.transform.GetChild (0).GetComponent<SkinnedMeshRenderer> ().materials[0].color = Color.cyan;
		yield return new WaitForSeconds (0.1f);
		DialogueComic.instance.DisplayDialogue(context.dialogue, opponentHitCount + 28, () =>
			{
				context.Opponent.transform.GetChild (0).GetComponent<SkinnedMeshRenderer> ().materials[0].color = Color.white;
			});

		opponentHitCount++;
		// Third hit: indicators hidden and an explosion emitted; after 2 s the opponent vanishes,
		// lockdown ends and the escort resumes with leading set and radius 50.
		if (opponentHitCount == 3) {
			enemyIndicatorNortheast.SetActive (false);
			enemyIndicatorSouthwest.SetActive (false);
			enemyIndicatorSoutheast.SetActive (false);
			enemyIndicatorNorthwest.SetActive (false);
			opponentExplosions.Emit (20);
			yield return new WaitForSeconds (2f);
			context.Opponent.gameObject.SetActive (false);
			lockdown = false;
			leading = true;
			followComplete = false;
			boy.GetComponent<CapsuleCollider>().radius = 50f;
		}
	}

	/// <summary>
	/// Clears the explosions list, waits 2 s, then exits to results.
	/// </summary>
	IEnumerator Detonation()
	{
		explosions.Clear ();
		yield return new WaitForSeconds (2f);

		Exit ();
	}

	/// <summary>
	/// Recursively moves 60 seconds into each minute and floors what is left. Example: (0, 125.4)
	/// becomes (1, 65.4), then (2, 5.4), shown as "2:05".
	/// </summary>
	void ConvertSecondsToMinutes(int minutes, float seconds)
	{
		if(seconds > 60)
		{
			minutes++;
			seconds -= 60;
			ConvertSecondsToMinutes(minutes, seconds);
		}
		else
		{
			InputController.instance.RaceTimer.text = minutes.ToString() + (seconds < 10 ? ":0" : ":") + Mathf.FloorToInt(seconds).ToString();
		}
	}
}
