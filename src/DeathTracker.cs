/*
 * Runs the player's death sequences as coroutines. Each one freezes movement, pulls the camera
 * back, waits and fades to black. It then restores the player, either at ContinueSpawn or by
 * leaving the current mission for freeroam, fades back in and returns control. The private dead
 * flag makes a second call during a running sequence do nothing, and it is cleared only when the
 * sequence finishes. On the first death (tutorialHealthLost false), the health-lost dialogue is
 * shown and movement is freed only in its callback.
 */
using System.Collections;
using UnityEngine;

public class DeathTracker : MonoBehaviour
{

    public static DeathTracker _instance;
    public Transform NewGameSpawn;
    public Transform ContinueSpawn;
    bool dead;

    public static DeathTracker instance
    {
        get
        {

            if (_instance == null)
            {
                _instance = FindObjectOfType<DeathTracker>();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    public void MovePlayer()
    {
        
    }

    public void PlayerDeath()
    {
        StartCoroutine(PlayerDeath2());
    }

    public void MissionDeath()
    {
        StartCoroutine(MissionDeath2());
    }

    public IEnumerator MissionDeath2()
    {
        if (!dead)
        {
            dead = true;
            PlayerController player = GMRewrite.currentCharacter as PlayerController;
            // Movement stays off until the end of the sequence or until the dialogue callback
            // runs.
            player.canMove = false;

            // The camera is pulled out to 7.5 up and 25 max distance only for a perspective
            // camera. The later reset to 1 and 10 runs either way.
            if (!CameraRewrite.instance.GetCamera.orthographic)
            {
                CameraRewrite.instance.distanceUp = 7.5f;
                CameraRewrite.instance.cameraMaxDistance = 25;
            }

            yield return new WaitForSeconds(2);
            // The fade is started without waiting on its return value. After one end-of-frame
            // wait, the loop below polls Fader.status until it reports ENDFADE.
            Fader.instance.Fade(new Color(0, 0, 0), 1f, false, () => { });
            yield return new WaitForEndOfFrame();

            while (Fader.status != Fader.FaderStatus.ENDFADE)
            {
                yield return null;
            }

            CameraRewrite.instance.distanceUp = 1f;
            CameraRewrite.instance.cameraMaxDistance = 10;

            // The mission is left while the screen is black, with the mission's own fade turned
            // off.
            GMRewrite.currentMission.ExitToFreeroam(fade: false, freeroaming: false);

            Fader.instance.Fade(new Color(0, 0, 0), 1f, true, () => { });
            yield return new WaitForEndOfFrame();

            while (Fader.status != Fader.FaderStatus.ENDFADE)
            {
                yield return null;
            }

            while (CenterScreenText.showing)yield return null;

            // The tutorial flag is set before the dialogue shows, so the dialogue appears at most
            // once across both death paths.
            if (!GMRewrite.tutorialHealthLost)
            {
                GMRewrite.tutorialHealthLost = true;

                DialogueComic.instance.DisplayDialogue(
                    DEBUG_GlobalUpdate.instance.healthLostDialogue,
                    0,
                    () =>
                    {
                        player.canMove = true;
                    }
                );
            }
            else
            {
                player.canMove = true;
            }

            dead = false;
        }
    }

    public IEnumerator PlayerDeath2()
    {
        if (!dead)
        {
            dead = true;
            PlayerController player = GMRewrite.currentCharacter as PlayerController;
            player.canMove = false;
            CameraRewrite.instance.distanceUp = 7.5f;
            CameraRewrite.instance.cameraMaxDistance = 25;

            yield return new WaitForSeconds(2);
            // Here the coroutine yields Fade's return value directly instead of polling
            // Fader.status.
            yield return Fader.instance.Fade(new Color(0, 0, 0), 1f, false, () => { });
            // Player actions are cancelled before the player is moved to ContinueSpawn's position
            // and rotation under the black screen.
            player.CancelEverything(false);
            player.transform.position = ContinueSpawn.position;
            player.transform.rotation = ContinueSpawn.rotation;
            CameraRewrite.instance.distanceUp = 1f;
            CameraRewrite.instance.cameraMaxDistance = 10;
            yield return Fader.instance.Fade(new Color(0, 0, 0), 1f, true, () => { });

            if (!GMRewrite.tutorialHealthLost)
            {
                GMRewrite.tutorialHealthLost = true;

                DialogueComic.instance.DisplayDialogue(
                    DEBUG_GlobalUpdate.instance.healthLostDialogue,
                    0,
                    () =>
                    {
                        player.canMove = true;
                    }
                );
            }
            else
            {
                player.canMove = true;
            }

            dead = false;
        }
    }
}
