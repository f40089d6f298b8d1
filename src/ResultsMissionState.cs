/*
 * Ends a mission run. Entry moves the player and opponent to their end points, undoes the objects
 * the mission toggled and respawns regular city population. It then optionally plays outro comic
 * panels before a closure that awards bones on a win or counts a failure, fades in and shows the
 * result text. Exit leads to OutsideMissionState, after the outro dialogue on a win. After a
 * main-mission loss it offers a paid skip on every fifth failure, and otherwise shows an ad if one
 * is ready. A granted skip fades out, marks the mission completed, moves the player to the win
 * exit and plays the outro.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class ResultsMissionState : MissionState {

	public ResultsMissionState(MissionExtension ext) : this(ext.context) { }
	public ResultsMissionState(MissionState state) : this(state.context) { }
	public ResultsMissionState(MissionContext context) : base() { this.context = context; }

	public override void PreEntry() {
	}

	/// <summary>
	/// One comic panel in a chain: its panel id, whether another panel follows it, and whether it
	/// can be skipped.
	/// </summary>
	private class CutsceneQueue {
		public CutsceneQueue(bool hasAnother, int panel, bool skippable)
		{
			this.hasAnother = hasAnother;
			this.panel = panel;
			this.skippable = skippable;
		}

		public bool hasAnother = false;
		public bool skippable = false;
		public int panel = -1;
	}

	public override void Entry() {
		//Gizmo Color
		context.gizmoColor = Color.green;

		GMRewrite.currentMission = null;
		context.Player.canMove = false;
		context.Player.transform.position = context.PlayerEnd.position;
		context.Player.transform.forward = context.PlayerEnd.forward;
		((PlayerController)context.Player).CancelEverything ();
		
		GMRewrite.canChangeControl = false;
		
		if (context.Opponent) {
			context.Opponent.transform.position = context.OpponentEnd.position;
			context.Opponent.transform.forward = context.OpponentEnd.forward;

			AI_WanderMovement wander = MovementBase.CreateWander();
			wander.SetWaypoint(context.OpponentEnd);
			context.Opponent.SetMovement(wander);
		}

		// These two loops reverse the setup: EnableThese objects go inactive and DisableThese
		// objects go active again.
		foreach (var go in context.EnableThese) {
			go.SetActive(false);
		}

		foreach (var go in context.DisableThese) {
			go.SetActive(true);
		}


		CityPopulationManager[] manas = CityPopManTracker.instance.GetRegulars();
		for (int i = 0 ; i < manas.Length ; ++ i)
		{
			// Each regular manager may spawn only if people are out at the current time of day. It
			// returns its citizens and then spawns 48.
			manas[i].canSpawn = DayNightManager.GetTimeOfDayByID(DayNightManager.currentTimeOfDayID).peopleOn;
			manas[i].ReturnAllCitzens();
			manas[i].SpawnCitizens(48);
		}

		Debug.Log("Restarting " + context.restarting + " | Freeroaming " + context.freeroaming);
		System.Action beginning = () => {
			if (context.Win)
			{
				context.CompletionCount++;
				// MissionCompleted is read before it is set to true, so the first win pays
				// BonesReward and every later win pays BonesRepeatReward.
				if (context.MissionCompleted)
				{ GMRewrite.SetScore(GMRewrite.GetScore() + context.BonesRepeatReward); }
				else
				{ GMRewrite.SetScore(GMRewrite.GetScore() + context.BonesReward); }
				context.MissionCompleted = true;
				context.MissionCompleteRunOnce();
				context.seenOutro = true;
			}
			else if (!context.restarting && !context.freeroaming) context.FailureCount++;
			Fader.instance.Fade(Color.black, 1.0f, true, () => {
				if (context.Win) {
					CenterScreenText.instance.SetText(context.WinMessage, 1.0f);
				} else {
					CenterScreenText.instance.SetText(context.LoseMessage, 1.0f);
				}
				Exit();
			});

			AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 1.0f);
			AudMgr.PlayBGM(AudMgr.instance.FreeroamMusic);
		};

		// The queue is built before beginning runs, so on a first win seenOutro is still false and
		// the panels cannot be skipped.
		if (context.playCutsceneOutro && context.Win) {
			int size = context.outroToPlay.Length;

			List<CutsceneQueue> queue = new List<CutsceneQueue>();
			for (int i = 0; i < size; i ++) {
				// For three panels, hasAnother comes out true, true, false, so the last panel
				// hands control to the final action.
				bool hasAnother = i < size - 1;
				queue.Add(new CutsceneQueue(hasAnother, context.outroToPlay[i], context.seenOutro));
			}

			Play(queue.ToArray(), beginning);
		} else {
			beginning.Invoke();
		}

		Minimap2ElectricBoogaloo.instance.GenerateIcons();
	}

	void Play(CutsceneQueue[] queue, System.Action final) {
		System.Action<CutsceneQueue[], int> recurse = null;
		// recurse is declared as null first so the lambda can refer to itself. The queue must hold
		// at least one panel, because index 0 is read unconditionally.
		recurse = new System.Action<CutsceneQueue[], int>((CutsceneQueue[] panels, int depth) => {
			if (panels[depth].hasAnother) {
				ComicCutsceneManager.PlayComic(panels[depth].panel,
				                               () => { recurse.Invoke(panels, depth + 1); },
				                               panels[depth].skippable);
			} else {
				ComicCutsceneManager.PlayComic(panels[depth].panel, final, panels[depth].skippable);
			}
		});

		recurse.Invoke(queue, 0);
	}

	public override void Update() {
	}

	public void Exit() { Exit(true); }
	public override void Exit(bool fade) {
		ExitToState(new OutsideMissionState(this), fade);
	}

	static private System.Action<UnityEngine.Advertisements.ShowResult> so = null;
	static System.Action sq = null;
	static System.Action sr = null;
	
	public override void ExitToState(MissionState state, bool fade) {
		context.Player.canMove = true;

		GMRewrite.canChangeControl = true;
		if (context.Win) {
			// On a win, the next state is entered only after the outro dialogue closes.
			DialogueComic.instance.DisplayDialogue(context.outroDialog, context.outroIndex, () => {
				context.state = state;
				context.state.Entry();

				// HACK: show the tutorial string if you just finished a mission and lost all your stamina
				if (GMRewrite.currentCharacter.Stamina.currentValue <= 0 && !GMRewrite.tutorialStaminaLost) {
					DialogueComic.instance.DisplayDialogue(DEBUG_GlobalUpdate.instance.staminaLostDialogue, 0, () => {});
					GMRewrite.tutorialStaminaLost = true;
				}
			});
		} else {
			context.state = state;
			context.state.Entry();

			if (!context.MissionCompleted && context.MissionType == MissionType.MAINMISSION) {
				// offer to skip the level if you've failed a mission 5 times
				if (context.failureCount > 0 && context.failureCount % 5 == 0) {
					context.StartCoroutine (SkipLevel());
				// otherwise, see if you can show him an ad
				} else if (AdsWrapper.IsReady ()) {
					AdsWrapper.Show ((UnityEngine.Advertisements.ShowResult result) => {});
				}
			}
		}
	}

	private IEnumerator SkipLevel () {
		context.Player.canMove = false;

		YesNoDialog.instance.Initialize("SKIP THIS LEVEL FOR $0.99?", 
			new string[] {"YES", "NO"}, new _callbacks[] { Yes, No });
		yield return YesNoDialog.instance.ShowDialog();
	}

	private void Yes () {
		YesNoDialog.instance.DestroyWindow = true;

		context.Player.canMove = true;

		try {
			// Any exception from starting the purchase is caught and ignored. The dialog is
			// already closed and the player can move.
			Purchaser.instance.BuyProductID ("SKPLVL", BuyUnityCompleted);
		} catch {}
	}

	private void BuyUnityCompleted (bool success) {
		// The success argument is not read. The skip depends on GMRewrite.canSkipLevel, which is
		// cleared here so it is consumed once.
		if (GMRewrite.canSkipLevel) {
			GMRewrite.canSkipLevel = false;
			context.MissionCompleted = true;

			Fader.instance.Fade(Color.black, 1.0f, false, () => {
				// The time of day is set from the mission's Daytime flag before the player is
				// placed at the win exit.
				DayNightManager.SetTimeOfDay (DayNightManager.GetTimeOfDayByName(context.Daytime ? "Day" : "Night"));
				context.Player.transform.position = context.missionExtension.GetWinExit.position;
				context.Player.transform.rotation = context.missionExtension.GetWinExit.rotation;

				int size = context.outroToPlay.Length;
				// Unlike Entry, an empty outro list here goes straight to the fade-in without
				// calling Play.
				if (size > 0) {
					List<CutsceneQueue> queue = new List<CutsceneQueue>();
					for (int i = 0; i < size; i ++) {
						bool hasAnother = i < size - 1;
						queue.Add(new CutsceneQueue(hasAnother, context.outroToPlay[i], context.seenOutro));
					}
					
					Play(queue.ToArray(), () => {
						Fader.instance.Fade(Color.black, 1.0f, true, () => {
							context.MissionCompleteRunOnce ();
							DialogueComic.instance.DisplayDialogue (context.outroDialog, context.outroIndex, () => {});
						});
					});
				} else {
					Fader.instance.Fade(Color.black, 1.0f, true, () => {
						context.MissionCompleteRunOnce ();
						DialogueComic.instance.DisplayDialogue (context.outroDialog, context.outroIndex, () => {});
					});
				}
			});
		}

		// HACK: forcibly update the stats on the purchase menu
		AccessoryShop.instance.UpdateScore ();
		AccessoryShop.instance.UpdateReferences ();
	}

	private void No () {
		YesNoDialog.instance.DestroyWindow = true;
		context.Player.canMove = true;
	}

	/*
	 * 
	 * OnTrigger Callbacks
	 * 
	 */

	public override void OnTriggerEnter(Collider col) { }
	public override void OnTriggerExit(Collider col) { }
}
