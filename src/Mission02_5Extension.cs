/*
 * Runs a mission where the player digs at a marked spot to set off a short cutscene of a second
 * character walking across the scene. Entry shows the opening dialogue and hands over control when
 * it closes. UpdateExtension checks overlap with FinishLine to choose between DIG and JUMP for the
 * main button, and a dig there starts MissionCinematic. The cinematic fades out, parks the camera
 * and actors, walks PlayerBentley from start to end, and then wins and exits. ExitToState puts
 * back the camera mode saved by the cinematic.
 */
using System.Collections;
using UnityEngine;

public class Mission02_5Extension : MissionExtension {
	public Transform FinishLine;
	public bool digReady;
	public Entity PlayerBentley;
	public Transform BentleyStart;
	public Transform BentleyEnd;
	public Transform CameraPos;
	/// <summary>
	/// Camera mode saved when the cinematic takes over the camera. ExitToState restores it and
	/// clears it, and the null check skips the restore when no cinematic ran.
	/// </summary>
	BaseCameraMode storedCameraMode;

	public Mission02_5Extension(MissionState state) : this(state.context) { }
	public Mission02_5Extension(MissionContext context) {
		this.context = context;
	}

	public override void PreEntry() {
		base.PreEntry();
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
	}

	public override void Entry() {
		context.gizmoColor = Color.blue;

		DialogueComic.instance.DisplayDialogue(context.dialogue, 0, delegate {
			context.Player.canMove = true;
			GMRewrite.canChangeControl = true;
			AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
			AudMgr.PlayBGM(context.MissionSong);
		});
	}

	public override void UpdateExtension() {

		// The assignment inside the condition updates digReady every frame from the bounds
		// overlap. The if body is empty.
		if (digReady = FinishLine.GetComponent<Collider>().bounds.Intersects(context.Player.GetComponent<Collider>().bounds)) {
		}

		InputController.MainButtonType mainButtonType = digReady ? InputController.MainButtonType.DIG : InputController.MainButtonType.JUMP;

		InputController.instance.ChangeMainButton(mainButtonType);

		// Requires both a dig input and the overlap in the same frame. Hiding FinishLine and
		// clearing digReady stops the cinematic from being started again.
		if ((context.Player as PlayerController).digTick && digReady) {
			context.Player.canMove = false;
			GMRewrite.canChangeControl = false;
			FinishLine.gameObject.SetActive(false);
			digReady = false;
			InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
			AnimateBentley();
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
		GMRewrite.canChangeControl = false;
		AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
		InputController.instance.ChangeMainButton(InputController.MainButtonType.JUMP);
		context.state = state;

		// The three branches run the same restore. A win first shows dialogue and then fades, a
		// loss with fade only fades, and a loss without fade restores at once.
		if (context.Win) {
			DialogueComic.instance.DisplayDialogue(context.dialogue, 11, delegate {
				Fader.instance.Fade(Color.black, 1, false, delegate {
					if (storedCameraMode != null) {
						CameraRewrite.instance.SetMovementMode(storedCameraMode);
						storedCameraMode = null;
					}
					FinishLine.gameObject.SetActive(true);
					context.state.Entry();
				});
			});
		}
		else if (fade) {
			Fader.instance.Fade(Color.black, 1, false, delegate {
				if (storedCameraMode != null) {
					CameraRewrite.instance.SetMovementMode(storedCameraMode);
					storedCameraMode = null;
				}
				FinishLine.gameObject.SetActive(true);
				context.state.Entry();
			});
		} else {
			if (storedCameraMode != null) {
				CameraRewrite.instance.SetMovementMode(storedCameraMode);
				storedCameraMode = null;
			}
			FinishLine.gameObject.SetActive(true);
			context.state.Entry();
		}
	}

	public override void OnTriggerEnter(Collider col) {
	}

	void AnimateBentley() {
		StartCoroutine(MissionCinematic());
	}

	IEnumerator MissionCinematic() {
		InputController.instance.GameplayContainer.SetActive(false);
		MovementBase storedMovement = null;
		// Flag set by each fade callback. The loops below yield frame by frame until it is set, so
		// each step waits for its fade to finish.
		bool ready = false;
		Fader.instance.Fade(Color.black, 1f, false, delegate {
			storedCameraMode = CameraRewrite.instance.GetCameraMode;
			CameraRewrite.instance.SetMovementMode(null);
			CameraRewrite.instance.transform.position = CameraPos.position;
			CameraRewrite.instance.transform.rotation = CameraPos.rotation;
			context.Player.transform.position = context.PlayerEnd.position;
			context.Player.transform.rotation = context.PlayerEnd.rotation;
			PlayerBentley.transform.position = BentleyStart.position;
			PlayerBentley.transform.rotation = BentleyStart.rotation;
			PlayerBentley.gameObject.SetActive(true);
			// The walker's own movement is saved and replaced with idle during the scripted walk,
			// then handed back after it.
			storedMovement = PlayerBentley.movement;
			PlayerBentley.SetMovement(MovementBase.CreateIdle());
			ready = true;
		});

		while (!ready) {
			yield return null;
		}
		ready = false;
		PlayerBentley.anim.SetBool("Laying", true);
		Fader.instance.Fade(Color.black, 1f, true, delegate {
			ready = true;
		});
		while (!ready) {
			yield return null;
		}
		float fraction = 0;
		// Each frame fraction grows by deltaTime times speed over distance, so the walk takes
		// distance divided by speed seconds. For example, 10 units at speed 1 takes 10 seconds.
		float distance = (BentleyEnd.position - BentleyStart.position).magnitude;
		float speed = 1f;
		while (fraction < 1) {
			fraction += Time.deltaTime * speed / distance;
			PlayerBentley.anim.SetFloat("Speed", 1f);
			PlayerBentley.transform.position = Vector3.Lerp(BentleyStart.position, BentleyEnd.position, fraction);
			yield return null;
		}
		PlayerBentley.anim.SetBool("Laying", false);
		PlayerBentley.gameObject.SetActive(false);
		PlayerBentley.SetMovement(storedMovement);
		yield return new WaitForSeconds(1f);
		// The gameplay UI comes back only after the one-second pause that follows the walk.
		InputController.instance.GameplayContainer.SetActive(true);
		context.Player.gameObject.SetActive(true);
		context.Win = true;
		Exit();
	}
}
