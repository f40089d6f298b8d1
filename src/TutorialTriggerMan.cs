/*
 * Runs the scripted tutorial from its public entry points: each step locks control, drives the
 * focus vignette and dialogue panels through nested completion callbacks, and restores control
 * when the last callback fires. Dialogue entries are picked by fixed indices per step, and the
 * action steps also switch the main input button. Exit saves progress, fades to black, marks the
 * tutorial finished and loads the scene at build index 5.
 */
using UnityEngine;
using System.Collections;
using Random = UnityEngine.Random;
using System;

public class TutorialTriggerMan : MonoBehaviour {

	public ComicLine[] dialogue;
	
	// Use this for initialization
	void Start () {
		// Replaces whatever background music is playing with the LegendsShopMusic track.
		AudMgr.StopBGM ();
		AudMgr.PlayBGM (AudMgr.instance.LegendsShopMusic);
	}
	
	public void Intro() {
		// Control stays off until the final dialogue of the intro chain completes.
		GMRewrite.canChangeControl = false;
		GMRewrite.currentCharacter.canMove = false;
		StartCoroutine (intro ());
	}
	
	public void Attack() {
		// Attack, KnockDown, Catch and Dig share one pattern: lock control, cancel the player's
		// current actions, set the main button, fade in focus point 0, show one dialogue entry
		// (10, 11, 12 or 13), fade out, then re-enable control and movement.
		GMRewrite.canChangeControl = false;
		(GMRewrite.currentCharacter as PlayerController).CancelEverything(false);
		InputController.instance.ChangeMainButton (InputController.MainButtonType.LANRILOR);
		TutorialUIFocus.instance.Display (0, 1f, TutorialUIFocus.FadeMode.FADEIN, () =>
		{
			DialogueComic.instance.DisplayDialogue(dialogue, 10, false, () =>
			{
				TutorialUIFocus.instance.Display(0, 1f, TutorialUIFocus.FadeMode.FADEOUT, () =>
				{
				    // Restored only in the innermost callback, so control stays locked if any
				    // earlier step never calls back.
				    GMRewrite.canChangeControl = true;
				    GMRewrite.currentCharacter.canMove = true;
				});
			});
		});
	}
	
	public void KnockDown() {
		GMRewrite.canChangeControl = false;
		(GMRewrite.currentCharacter as PlayerController).CancelEverything(false);
		InputController.instance.ChangeMainButton (InputController.MainButtonType.ATTACK);
		TutorialUIFocus.instance.Display (0, 1f, TutorialUIFocus.FadeMode.FADEIN, () =>
		{
			DialogueComic.instance.DisplayDialogue(dialogue, 11, false, () =>
			{
				TutorialUIFocus.instance.Display(0, 1f, TutorialUIFocus.FadeMode.FADEOUT, () =>
				{
				    GMRewrite.canChangeControl = true;
				    GMRewrite.currentCharacter.canMove = true;
				});
			});
		});
	}
	
	public void Catch() {
		GMRewrite.canChangeControl = false;
		(GMRewrite.currentCharacter as PlayerController).CancelEverything(false);
		InputController.instance.ChangeMainButton (InputController.MainButtonType.CATCH);
		TutorialUIFocus.instance.Display (0, 1f, TutorialUIFocus.FadeMode.FADEIN, () => 
		{
			DialogueComic.instance.DisplayDialogue(dialogue, 12, false, () =>
			{
				TutorialUIFocus.instance.Display(0, 1f, TutorialUIFocus.FadeMode.FADEOUT, () =>
				{
				    GMRewrite.canChangeControl = true;
				    GMRewrite.currentCharacter.canMove = true;
				});
			});
		});
	}
	
	public void Dig() {
		GMRewrite.canChangeControl = false;
		(GMRewrite.currentCharacter as PlayerController).CancelEverything(false);
		InputController.instance.ChangeMainButton (InputController.MainButtonType.DIG);
		TutorialUIFocus.instance.Display (0, 1f, TutorialUIFocus.FadeMode.FADEIN, () =>
		{
			DialogueComic.instance.DisplayDialogue(dialogue, 13, false, () =>
			{
				TutorialUIFocus.instance.Display(0, 1f, TutorialUIFocus.FadeMode.FADEOUT, () =>
				{
				    GMRewrite.canChangeControl = true;
				    GMRewrite.currentCharacter.canMove = true;
				});
			});
		});
	}
	
	public void Exit() {
		// The score is reset and saved before the dialogue, then saved again once the finished
		// flags are set.
		GMRewrite.SetScore (0);
		GMRewrite.SaveGame ();
		GMRewrite.canChangeControl = false;
		GMRewrite.currentCharacter.canMove = false;
		DialogueComic.instance.DisplayDialogue (dialogue, 14, false, () => {
			Fader.instance.Fade (Color.black, 1f, false, () => 
			{
				// Control is given back after the fade to black, before the short wait that
				// precedes the scene load.
				GMRewrite.canChangeControl = true;
				GMRewrite.currentCharacter.canMove = true;
				Fader.instance.Wait(0.1f, () => 
				{
					GMRewrite.tutorialStaminaLost = false;
					GMRewrite.FinishedTutorial = true;
					GMRewrite.SaveGame ();
					// A forced collection runs just before the synchronous load of build index 5.
					System.GC.Collect();
					UnityEngine.SceneManagement.SceneManager.LoadScene(5);
				});
			});
		});
	}
	
	IEnumerator intro()
	{
		// The whole intro is one callback chain: dialogues 0, 2, 3, 5, 6, 7, 20 and 8 alternate
		// with focus points 0, 2, 3, 4 and 1, each step waiting for the one before.
		DialogueComic.instance.DisplayDialogue (dialogue, 0, false, () => {
			// Vignette size marks each phase: 300 for the opening, 150 for the small points, 750
			// while the interaction menu is open, then 300 again.
			TutorialUIFocus.instance.SetSize(new Vector2(300f, 300f));
			TutorialUIFocus.instance.Display(0, 1f, TutorialUIFocus.FadeMode.FADEIN, () => {
				DialogueComic.instance.DisplayDialogue(dialogue, 2, false, () => {
					TutorialUIFocus.instance.SetSize(new Vector2(150f, 150f));
					TutorialUIFocus.instance.Display(2, 1f, TutorialUIFocus.FadeMode.NONE, () => {
						DialogueComic.instance.DisplayDialogue(dialogue, 3, false, () => {
							TutorialUIFocus.instance.Display(3, 1f, TutorialUIFocus.FadeMode.NONE, () => {
								DialogueComic.instance.DisplayDialogue(dialogue, 5, false, () => {
									TutorialUIFocus.instance.Display(4, 1f, TutorialUIFocus.FadeMode.NONE, () => {
										DialogueComic.instance.DisplayDialogue(dialogue, 6, false, () => {
											TutorialUIFocus.instance.Display(1, 1f, TutorialUIFocus.FadeMode.NONE, () => {
												DialogueComic.instance.DisplayDialogue(dialogue, 7, false, () => {
													TutorialUIFocus.instance.Display(1, 1f, TutorialUIFocus.FadeMode.NONE, () => {
														// The menu is toggled open for dialogue 20 and
														// toggled back after it, so the two calls must stay
														// paired.
														InputController.instance.ToggleInteractionMenu();
														TutorialUIFocus.instance.SetSize(new Vector2(750f, 750f));
														TutorialUIFocus.instance.SetFocus(0);
														DialogueComic.instance.DisplayDialogue(dialogue, 20, false, () => {
															InputController.instance.ToggleInteractionMenu();
															TutorialUIFocus.instance.Display(0, 1f, TutorialUIFocus.FadeMode.FADEOUT, () => {
																TutorialUIFocus.instance.SetSize(new Vector2(300f, 300f));
																DialogueComic.instance.DisplayDialogue(dialogue, 8, false, () => 
																{
																	GMRewrite.canChangeControl = true;
																	GMRewrite.currentCharacter.canMove = true;
																});
															});
														});
													});
												});
											});
										});
									});
								});
							});
						});
					});
				});
			});
		});
		// The coroutine only starts the chain and ends a frame later; the callbacks carry the
		// sequence on.
		yield return null;
	}
}
