/*
 * Prepares a mission run and hands off straight to InProgressState. Entry clears the win flag,
 * places the player and opponent at their starts, optionally stops traffic, enables the mission's
 * objects and lowers the music, then calls Exit. ExitToState plays intro comic panels unless the
 * run is a restart. A closure then clears the restart and free-roam flags and runs the new state's
 * PreEntry and Entry, fading in first unless delayFadeIn is set.
 */
using UnityEngine;
using System.Collections.Generic;

internal class SetupMissionState : MissionState {

	public SetupMissionState(MissionState state) : this(state.context) { }
	public SetupMissionState(MissionContext context) : base() { this.context = context; }

	public override void PreEntry() {
	}

	private class CutsceneQueue {
		public CutsceneQueue(bool hasAnother, int panel, bool skippable) {
			this.hasAnother = hasAnother;
			this.panel = panel;
			this.skippable = skippable;
		}

		public bool hasAnother = false;
		public bool skippable = false;
		public int panel = -1;
	}

	public override void Entry() {
		context.Win = false;
		
		//Gizmo Color
		context.gizmoColor = Color.red;
		GMRewrite.canChangeControl = false;
		
		//position player and opponent at their start points
		context.Player.transform.position = context.PlayerStart.position;
		context.Player.transform.forward = context.PlayerStart.forward;
		context.Player.canMove = false;

		if (context.DisableTraffic) {
			// Every population manager, not only the regulars, stops spawning and returns its
			// citizens. ResultsMissionState later respawns only the regulars.
			CityPopulationManager[] mana = CityPopManTracker.instance.GetAll();
			for (int i = 0 ; i < mana.Length ; ++ i) {
				mana[i].canSpawn = false;
				mana[i].ReturnAllCitzens();
			}
		}

		if (context.Opponent) {
			context.Opponent.SetMovement(MovementBase.CreateIdle());
			context.Opponent.transform.rotation = Quaternion.LookRotation(context.OpponentStart.forward);
			context.Opponent.transform.position = context.OpponentStart.position;
		}

		foreach (var go in context.EnableThese) {
			go.SetActive(true);
		}
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1.0f);


		// Exit runs synchronously at the end of Entry, so this state never gets an Update of its
		// own.
		Exit(); //skip setup state
	}

	public override void Update() {
	}

	public void Exit() { Exit(true); }
	public override void Exit(bool fade) {
		ExitToState(new InProgressState(context.GetMissionParameters()), fade);
	}

	public override void ExitToState(MissionState state, bool fade) {
		GMRewrite.canChangeControl = true;

		System.Action final = () => {
			// restarting is read by the intro check below before this closure resets it, so a
			// restart skips the intro only once.
			context.restarting = false;
			context.freeroaming = false;
			context.state = state;
			context.state.PreEntry();

			context.seenIntro = true;

			// With delayFadeIn set, Entry runs at once without the fade-in.
			if (context.delayFadeIn) {
				context.state.Entry();
			} else {
				Fader.instance.Fade(Color.black, 1.0f, true, () => {
					context.state.Entry();
				});
			}
		};

		if (context.playCutsceneIntro && !context.restarting) {
			int size = context.introToPlay.Length;

			List<CutsceneQueue> queue = new List<CutsceneQueue>();
			for (int i = 0 ; i < size ; ++ i) {
				bool hasAnother = i < size - 1;
				// Panels become skippable once seenIntro is true. It is set in the final action,
				// so that happens from the second run onward.
				queue.Add(new CutsceneQueue(hasAnother, context.introToPlay[i], context.seenIntro));
			}

			Play(queue.ToArray(), final);
		} else {
			final.Invoke();
		}
	}

	void Play(CutsceneQueue[] queue, System.Action final) {
		System.Action<CutsceneQueue[], int> recurse = null;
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
	
	/*
	 * 
	 * OnTrigger Callbacks
	 * 
	 */

	public override void OnTriggerEnter(Collider col) { }
	public override void OnTriggerExit(Collider col) { }
}
