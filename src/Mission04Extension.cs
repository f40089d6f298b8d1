/*
 * Runs a smoke-filled warehouse mission in first person where the player must keep reaching
 * fresh-air zones while crossing to a finish line. PreEntry saves stamina, the catwalk poses,
 * object active states, fog and camera clip planes, and then applies the mission's fog, clip
 * planes and FPS control. UpdateExtension refills stamina inside fresh-air zones and drains it
 * elsewhere. Once stamina is gone, one health point is lost per second of choking. The KillZone
 * exits as a loss and the FinishLine exits as a win. ExitToState picks the win or lose exit point,
 * then restores every saved value inside the fade callback.
 */
using System.Collections;
using UnityEngine;

public class Mission04Extension : MissionExtension {
	public Transform FreshAirZones;
	public Transform WinExit;
	public Transform LoseExit;
	public bool breathing;
	bool introCompleted;
	public float chokeTimer;
	public Collider KillZone;
	public Collider FinishLine;
	public Rigidbody[] Catwalks;
	/// <summary>
	/// Catwalk poses captured on the first PreEntry only, while stored is still null. Every entry
	/// after that puts the catwalks back to those poses and makes them kinematic again.
	/// </summary>
	StoredValues[] stored;

	public Mission04Extension(MissionState state) : this(state.context) { }
	public Mission04Extension(MissionContext context) {
		this.context = context;
	}

	/// <summary>
	/// Objects hidden during the mission. wasActive records their previous activeSelf so
	/// ExitToState can bring back the same state.
	/// </summary>
	public GameObject[] RestoreAfter = new GameObject[0];
	bool[] wasActive = new bool[0];
	float oldNearClip;
	float oldFarClip;
	static float gray = 0.1764706f;
	static Color fogColor = new Color(gray, gray, gray, 1f);
	static float fogDensity = 0.025f;
	Color oldColor;
	float oldDensity;
	/// <summary>
	/// Static, so it is shared across instances and keeps its value once set on a win.
	/// </summary>
	public static bool MissionCompleted = false;
	float StoredHealth;
	float StoredStamina;
	public GameObject CleanWarehouse;
	public GameObject BurnedWarehouse;


	public override void PreEntry() {
		base.PreEntry();

		StoredStamina = context.Player.Stamina.currentValue;
		// Stamina is reset for the mission. The value saved just before is put back in the exit
		// callback.
		context.Player.Stamina.ResetStats();

		breathing = false;
		chokeTimer = 0;

		GMRewrite.ChangeControlMethod((int)CMRewrite.FPS);

		if (stored == null) {
			stored = new StoredValues[Catwalks.Length];
			for (int i = 0; i < Catwalks.Length; i++) {
				stored[i].pos = Catwalks[i].transform.position;
				stored[i].rot = Catwalks[i].transform.rotation;
			}
		}
		for (int i = 0; i < Catwalks.Length; i++) {
			if (stored != null) {
				Catwalks[i].transform.position = stored[i].pos;
				Catwalks[i].transform.rotation = stored[i].rot;
				Catwalks[i].isKinematic = true;
				Catwalks[i].GetComponent<AudioSource>().enabled = true;
			}
		}

		wasActive = new bool[RestoreAfter.Length];

		for (int i = 0; i < RestoreAfter.Length; i++) {
			wasActive[i] = RestoreAfter[i].activeSelf;
			RestoreAfter[i].SetActive(false);

		}

		oldNearClip = CameraRewrite.instance.GetCamera.nearClipPlane;
		oldFarClip = CameraRewrite.instance.GetCamera.farClipPlane;
		oldColor = RenderSettings.fogColor;
		oldDensity = RenderSettings.fogDensity;

		RenderSettings.fogColor = fogColor;
		RenderSettings.fogDensity = fogDensity;
		CameraRewrite.instance.GetCamera.farClipPlane = 750;
		CameraRewrite.instance.GetCamera.nearClipPlane = 0.1f;

		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);
	}

	struct StoredValues {
		public Vector3 pos;
		public Quaternion rot;
	}

	public override void Entry() {
		context.gizmoColor = Color.blue;

		DialogueComic.instance.DisplayDialogue(context.dialogue, 0, delegate {
			context.Player.canMove = true;
			introCompleted = true;
			AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
			print(AudMgr.GetMusicLevelVolume);
			AudMgr.PlayBGM(context.MissionSong);
		});
	}

	public override void UpdateExtension() {
		if (introCompleted) {
			for (int i = 0; i < FreshAirZones.childCount; i++) {
				// Any one overlapping zone is enough, and breathing is cleared again after each
				// update, so it always reflects the current frame.
				if (FreshAirZones.GetChild(i).GetComponentInChildren<BoxCollider>().bounds.Intersects(context.Player.ccont.bounds)) {
					breathing = true;
				}
			}

			if (breathing) {
				// Refills stamina by 1 per frame, clamped to the maximum. For example, with 99.5
				// out of 100, adding 1 would pass the maximum, so it is set to 100.
				if (context.Player.Stamina.currentValue + 1 < context.Player.Stamina.maxValue) {
					context.Player.Stamina.currentValue += 1f;
				} else {
					context.Player.Stamina.currentValue = context.Player.Stamina.maxValue;
				}
			} else if (context.Player.Stamina.currentValue > 0 && !GMRewrite.paused) {
				context.Player.Stamina.currentValue -= 0.1f;
			} else {
				chokeTimer += Time.deltaTime;
			}

			breathing = false;

			// The damage overlay turns on from 0.95 seconds of choking, just before each health
			// tick.
			InputController.instance.HealthDamage.SetActive(chokeTimer >= 0.95f);

			// Each full second of choking takes 1 health, clamped to the range from 0 to maximum
			// health, and restarts the count.
			if (chokeTimer >= 1) {
				chokeTimer = 0;
				context.Player.Health.currentValue = Mathf.Clamp(context.Player.Health.currentValue -= 1, 0, context.Player.Health.maxValue);
			}
		}

		// Uses the player's position against the KillZone bounds, while the finish line uses an
		// overlap with the character controller bounds.
		if (KillZone.bounds.Contains(context.Player.transform.position)) {
			Exit();
		}

		if (FinishLine.gameObject.activeInHierarchy) {
			if (FinishLine.bounds.Intersects(context.Player.ccont.bounds)) {
				context.Win = true;
				Exit();
			}
		}
	}

	public override void Exit() {
		Exit(true);
	}

	public override void Exit(bool fade) {
		if (exited == false) {
			print("Exiting");
			base.ExitToState(context.state, fade);
		}
	}

	public override void ExitToState(MissionState state, bool fade) {
		context.Player.canMove = false;
		introCompleted = false;
		InputController.instance.HealthDamage.SetActive(false);
		InputController.instance.Burning.SetActive(false);

		if (context.Win) {
			// The chosen transform goes to context.PlayerEnd, so a win and a loss place the player
			// in different spots.
			context.PlayerEnd = WinExit;
			MissionCompleted = true;
		} else {
			context.PlayerEnd = LoseExit;
		}
		context.state = state;
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1f);
		// Settings are restored inside the callback, so fog, clip planes, control method and
		// hidden objects change only after the screen has faded to black.
		System.Action callback = delegate {
			for (int i = 0; i < RestoreAfter.Length; i++) {
				RestoreAfter[i].SetActive(wasActive[i]);
			}
			GMRewrite.ChangeControlMethod(GMRewrite._previousMethod);
			RenderSettings.fogColor = oldColor;
			RenderSettings.fogDensity = oldDensity;
			CameraRewrite.instance.GetCamera.farClipPlane = oldFarClip;
			CameraRewrite.instance.GetCamera.nearClipPlane = oldNearClip;
			context.Player.Stamina.currentValue = StoredStamina;
			AudMgr.PauseBGM(false);
			context.state.Entry();
			InputController.instance.HealthDamage.SetActive(false);
			InputController.instance.Burning.SetActive(false);
		};
		if (fade) {
			Fader.instance.Fade(Color.black, 1f, false, callback);
		} else {
			callback();
		}
	}

	public override void OnTriggerEnter(Collider col) {
	}

	public void ReplaceWarehouse() {
		CleanWarehouse.SetActive(false);
		BurnedWarehouse.SetActive(true);
	}

	public override Transform GetWinExit {
		get {
			return WinExit;
		}
	}

	public void CatwalkCrash(AudioSource source) {
		StartCoroutine(Crash(source));
	}

	/// <summary>
	/// Plays the crash sound once and disables the source after the clip's length. PreEntry enables
	/// it again on the next attempt.
	/// </summary>
	IEnumerator Crash(AudioSource source) {
		source.Play();
		yield return new WaitForSeconds(source.clip.length);
		source.enabled = false;
	}

	public void GrantSouthIslandAchievement() {
		SocialWrapper.instance.GrantAchievement("YOUR_ACHIEVEMENT_ID_SOUTHERN_ISLAND_NATIVE");
	}
}
