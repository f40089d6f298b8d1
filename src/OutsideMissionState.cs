/*
 * Idle state of a mission before the player starts it. A trigger entry by the current character
 * while no mission runs either starts the mission or opens a refill prompt. The prompt opens when
 * the mission requires health and the character has none; it pauses the game and offers bones, an
 * ad or cancel. Starting sets a flag that the next Update turns into an exit toward
 * SetupMissionState. That exit fades to black and then calls the new state's Entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OutsideMissionState : MissionState {
	
	/// <summary>
	/// StartMission sets this flag and Update checks it, so the transition runs from Update on a
	/// later frame rather than inside the trigger, dialog or ad callback.
	/// </summary>
	private bool startRequested = false;
	public OutsideMissionState(MissionState state) : this(state.context) { }
	public OutsideMissionState(MissionContext context) : base() { this.context = context; }

	public override void PreEntry() {
	}

	public override void Entry() {
		//Gizmo Color
		context.gizmoColor = Color.gray;
	}

	/// <summary>
	/// This timer counts down every frame. A new health prompt opens only once it reaches zero,
	/// which keeps prompts at least hack_healthPromptTimeout (30) seconds apart.
	/// </summary>
	private float hack_healthPromptTimer;
	private float hack_healthPromptTimeout = 30;
	/// <summary>
	/// Refill price in score points. It is compared against GMRewrite.GetScore when choosing the
	/// dialog and subtracted in SpendBones.
	/// </summary>
	private int healthRefillCost = 2000;

	public override void Update() {
		hack_healthPromptTimer -= Time.deltaTime;

		if (context.RaceRing.activeSelf != (GMRewrite.currentMission == null))
			context.RaceRing.SetActive (GMRewrite.currentMission == null);

		if (startRequested) {
			Exit();
		}
	}

	public void Exit() { Exit(true); }
	public override void Exit(bool fade) {
		ExitToState(new SetupMissionState(this), fade);
	}

	public override void ExitToState(MissionState state, bool fade) {
		// The new state is stored before the fade, so the fade callback's Entry runs on it.
		context.state = state;
		GMRewrite.canChangeControl = false;
		foreach (var go in context.DisableThese) {
			go.SetActive(false);
		}

		((PlayerController)context.Player).CancelEverything ();

		//this should always be fade
		Fader.instance.Fade(Color.black, 1.0f, false, () => {
			context.state.Entry();
		});
	}

	private void PauseGame () {
		// A zero time scale freezes time-scaled updates while the dialog is up. Every dialog
		// callback (SpendBones, WatchAd, Decline) calls ResumeGame to restore it.
		Time.timeScale = 0.0f;

		// HACK: make the dialogue comic disappear during the pause screen
		if (DialogueComic.instance != null && DialogueComic.instance.playContainer != null)
			DialogueComic.instance.playContainer.SetActive (false);
	}

	private void ResumeGame () {
		Time.timeScale = 1.0f;

		// HACK: show the dialogue comic
		if (DialogueComic.instance != null && DialogueComic.instance.playContainer != null)
			DialogueComic.instance.playContainer.SetActive (true);
	}

	public override void OnTriggerEnter(Collider col) {
		if (GMRewrite.currentMission == null && col.Equals(GMRewrite.currentCharacter.GetComponent<Collider>())) {
			if (context.requiresHealth && GMRewrite.currentCharacter.Health.currentValue <= 0) {
				// make it so that users can't spam the confirmation box
				if (hack_healthPromptTimer <= 0.0f && !YesNoDialog.instance.IsShowing() && !AdsWrapper.isShowing) {
					hack_healthPromptTimer = hack_healthPromptTimeout;
					context.StartCoroutine(PromptUserToRefillHealth());
				}
			} else {
				StartMission();
			}
		}
	}

	public override void OnTriggerExit(Collider col) { }

	private IEnumerator PromptUserToRefillHealth() {
		PauseGame();

		// Example: with a score of 2500 and no ad ready, hasBones is true and the bones-only
		// dialog is shown. With neither option available, the single OKAY button simply declines.
		bool hasBones = GMRewrite.GetScore () >= healthRefillCost;
		if (AdsWrapper.IsReady() && hasBones) {
			YesNoDialog.instance.Initialize(string.Format("HEALTH NEEDED TO PLAY MAIN MISSIONS!  SPEND 2,000 BONES OR WATCH AN AD TO REFILL?"), 
				new string[] {"BONES", "WATCH AD", "CANCEL"}, new _callbacks[] {SpendBones, WatchAd, Decline});
		} else if (AdsWrapper.IsReady()) {
			YesNoDialog.instance.Initialize(string.Format("HEALTH NEEDED TO PLAY MAIN MISSIONS!  WATCH AN AD TO REFILL?"),
				new string[] {"WATCH AD", "CANCEL"}, new _callbacks[] {WatchAd, Decline});
		} else if (hasBones) {
			YesNoDialog.instance.Initialize(string.Format("HEALTH NEEDED TO PLAY MAIN MISSIONS!  SPEND {0} BONES TO REFILL?", healthRefillCost), 
				new string[] {"BONES", "CANCEL"}, new _callbacks[] {SpendBones, Decline});
		} else {
			YesNoDialog.instance.Initialize(string.Format("HEALTH NEEDED TO PLAY MAIN MISSIONS!  VISIT A SHOP TO REFILL."),
			                                new string[] {"OKAY"}, new _callbacks[] {Decline});
		}

		yield return YesNoDialog.instance.ShowDialog();
	}

	private void Decline () {
		ResumeGame ();

		YesNoDialog.instance.DestroyWindow = true;
	}

	private void StartMission () {
		context.Player = GMRewrite.currentCharacter;
		GMRewrite.currentMission = context;
		startRequested = true;
	}

	private void SpendBones () {
		ResumeGame ();

		YesNoDialog.instance.DestroyWindow = true;

		// refill the player's health
		GMRewrite.currentCharacter.Health.currentValue = GMRewrite.currentCharacter.Health.maxValue;
		// The score drops only after health is refilled, for example from 2500 to 500, and the
		// game is saved before the mission starts.
		GMRewrite.SetScore(GMRewrite.GetScore() - healthRefillCost);
		GMRewrite.SaveGame ();

		StartMission ();
	}

	private void WatchAd () {
		ResumeGame ();

		YesNoDialog.instance.DestroyWindow = true;

		// The game has already resumed and the window is closed, so with no ad ready the player
		// stays outside the mission.
		if (!AdsWrapper.IsReady()) {
			Debug.LogWarning("Advertisement is not ready in call to WatchAd().");
			return;
		}

		AdsWrapper.Show((UnityEngine.Advertisements.ShowResult result) => {
			// Only a finished ad refills health and starts the mission. Any other result leaves
			// the player outside with health unchanged.
			if (result == UnityEngine.Advertisements.ShowResult.Finished) {
				// unlock the health
				GMRewrite.currentCharacter.Health.currentValue = GMRewrite.currentCharacter.Health.maxValue;
				GMRewrite.SaveGame ();
				StartMission ();
			}
		});
	}

}
