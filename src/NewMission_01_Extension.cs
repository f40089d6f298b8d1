/*
 * Runs a chase race against a vehicle opponent. PreEntry records the opponent's base speed, starts
 * the roadside obstacles on looping patrols and stops civilian spawning. Entry puts the opponent
 * on the race-track waypoints and holds both racers until a dialogue and then a countdown finish.
 * Each frame the opponent's speed rises the closer the player is. Touching FinishLine marks a win,
 * and the opponent reaching EnemyFinish starts a cinematic that blows up the bridge only on a win
 * and then exits. initialSpeed from PreEntry is the value every later speed reset uses, so
 * PreEntry must run before UpdateExtension or ExitToState.
 */
using UnityEngine;
using System.Collections;

public class NewMission_01_Extension : MissionExtension
{
    /// <summary>
    /// Parent of the opponent's waypoints, handed to SetWaypoints together with deadzones.
    /// </summary>
    public Transform RaceTrack;
    public float[] deadzones;
    public float additionalSpeed = 15f;
    /// <summary>
    /// Radius within which the speed boost applies; it is also the radius of the debug circle drawn
    /// around the opponent.
    /// </summary>
    public float PlayerCloseThreshold = 250f;
    /// <summary>
    /// Opponent base speed captured in PreEntry; the boost always adds to this value, and exit
    /// restores it.
    /// </summary>
    private float initialSpeed = 0;
    public Collider FinishLine;
    public Collider EnemyFinish;
    /// <summary>
    /// Active only from the end of the countdown until ExitToState.
    /// </summary>
    public Collider VanHitCollider;

    public ParticleSystem BridgeExplosion;
    public ParticleSystem BridgeSmoke;
    public GameObject BridgeSection;

    public Obstacle[] obstacles;

    private AI_VehicleMovement patrol;

    public Transform cameraPosition;

    /// <summary>
    /// Camera mode saved by CinematicFinish and put back by the exit action, which then clears it;
    /// null means there is nothing to restore.
    /// </summary>
    private BaseCameraMode storedCameraMode;
    /// <summary>
    /// Marked Serializable so the obstacles array can be edited as plain data in the Inspector.
    /// </summary>
    [System.Serializable]
    public class Obstacle
    {
        public Entity obstacle;
        public Transform path;
        public Transform start;
        public bool direction;
        public bool foldout;
        public float runThreshold;
    }

    public override void PreEntry()
    {
        base.PreEntry();
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;
        // Must be read before UpdateExtension starts rewriting baseValue; a later read would pick
        // up a boosted speed.
        initialSpeed = context.Opponent.Speed.baseValue;
        EnemyFinish.gameObject.SetActive(true);
        FinishLine.gameObject.SetActive(true);
        BridgeSection.SetActive(true);

        SetupObstacles();
        // Civilian spawning is switched off and every existing citizen is returned, which clears
        // the streets for the race.
        var managers = CityPopManTracker.instance.GetAll();
        for (int i = 0; i < managers.Length; i++)
        {
            managers[i].canSpawn = false;
            managers[i].ReturnAllCitzens();
        }

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);
    }

    public override void Entry()
    {
        // The opponent follows the track once and does not loop. canMove stays false here so the
        // vehicle waits for the countdown.
        patrol = MovementBase.CreateVehicle(context.Opponent);
        patrol.deadzone = 15f;
        patrol.runDistanceThreshold = 0;
        patrol.slowDownThreshold = 0;
        patrol.direction = true;
        patrol.looping = false;
        patrol.horizontalOffset = 0;
        patrol.SetWaypoints(RaceTrack, deadzones);
        context.Opponent.SetMovement(patrol);
        context.Opponent.canMove = false;

        // Nested callbacks set the order: dialogue, then countdown, and only then music, control
        // and movement for both racers.
        DialogueComic.instance.DisplayDialogue(context.dialogue, 0, () => {

            CenterScreenText.instance.Countdown(() => {
                AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMusicLevelVolume, 0);
                AudMgr.PlayBGM(context.MissionSong);

                GMRewrite.canChangeControl = true;
                context.Player.canMove = true;
                context.Opponent.canMove = true;
                VanHitCollider.gameObject.SetActive(true);
            });
        });
    }

    private void SetupObstacles()
    {
        // Each obstacle is moved to its start pose and given a new looping patrol along its own
        // path. Its run threshold, offset and deadzone come from the entry or the entity.
        for (int i = 0; i < obstacles.Length; i++)
        {
            Obstacle obst = obstacles[i];
            var enemy = obstacles[i].obstacle;
            enemy.transform.position = obst.start.position;
            enemy.transform.rotation = obst.start.rotation;
            var patrol = MovementBase.CreatePatrol();
            patrol.horizontalOffset = enemy.initialPatrolOffset;
            patrol.baseWaitTime = 0;
            patrol.direction = obst.direction;
            patrol.looping = true;
            patrol.slowDownThreshold = 0;
            patrol.slowDownClose = false;
            patrol.runDistanceThreshold = obst.runThreshold;
            patrol.deadzone = enemy.initialDeadZone;
            patrol.SetWaypoints(obst.path, patrol.direction);
            enemy.SetMovement(patrol);
            // Clears animation state left from a previous run, including the bus-passenger pose.
            enemy.anim.SetTrigger("ResetAnimations");
            enemy.anim.SetBool("OnBusPed", false);
        }
    }

    public override void UpdateExtension()
    {
        #region SPEED CHANGE
        // Worked example with a threshold of 250 and additionalSpeed of 15: at a distance of 100,
        // p = 1 - 100/250 = 0.6 and the base speed becomes initialSpeed + 9. At a distance of 0
        // the boost is the full +15, and at 250 or more the speed is initialSpeed.
        float dist = Vector3.Distance(context.Opponent.transform.position, context.Player.transform.position);

        d_DrawCircle(context.Opponent.transform.position, PlayerCloseThreshold);

        if (dist < PlayerCloseThreshold)
        {
            dist = Mathf.Clamp(dist, 0, PlayerCloseThreshold);
            float p = 1 - (dist / PlayerCloseThreshold);
            context.Opponent.Speed.SetBaseValue(initialSpeed + (additionalSpeed * p));
        }
        else
        {
            context.Opponent.Speed.SetBaseValue(initialSpeed);
        }
        #endregion


        // The win is detected by overlap of bounds with the player's ccont. Speed.stat is set to 6
        // here, and the exit action sets it back to 0.
        if (FinishLine.bounds.Intersects(context.Player.ccont.bounds))
        {
            FinishLine.gameObject.SetActive(false);
            context.Win = true;
            context.Opponent.Speed.stat = 6;
        }



        // Reaching EnemyFinish ends the race whether or not the player has already won. The
        // trigger object is switched off here, and PreEntry switches it on again.
        if (EnemyFinish.bounds.Intersects(context.Opponent.ccont.bounds))
        {
            EnemyFinish.gameObject.SetActive(false);
            BridgeExplodes();
        }

    }

	void BridgeExplodes()
	{
        StartCoroutine(CinematicFinish());
	}

    /// <summary>
    /// Takes over the camera by clearing its movement mode and parking it at cameraPosition. It
    /// hides the gameplay controls, then freezes the player and moves them to PlayerEnd.
    /// </summary>
    IEnumerator CinematicFinish()
    {
        bool ready = false;

        storedCameraMode = CameraRewrite.instance.GetCameraMode;
        CameraRewrite.instance.SetMovementMode(null);
        CameraRewrite.instance.transform.position = this.cameraPosition.position;
        CameraRewrite.instance.transform.rotation = this.cameraPosition.rotation;
        InputController.instance.GameplayContainer.SetActive(false);
        ready = true;
        context.Player.canMove = false;
        context.Player.transform.position = context.PlayerEnd.position;
        while (!ready)
        {
            yield return null;
        }

        ready = false;

        // The bridge is destroyed only after a win. Each effect is null-checked, so any of them
        // can be left unassigned.
        if (context.Win)
        {
            if (BridgeExplosion) {
                BridgeExplosion.Emit(200);
                AudMgr.PlaySFX(AudMgr.instance.Bridge);
            }
            if (BridgeSmoke) {
                BridgeSmoke.gameObject.SetActive(true); 
            }

            if (BridgeSection) {
                BridgeSection.gameObject.SetActive(false);
            }
        }

        ready = true;
        while (!ready)
        {
            yield return null;
        }
        // Holds the shot for three seconds before the controls return and the mission exits with a
        // fade.
        yield return new WaitForSeconds(3);
        InputController.instance.GameplayContainer.SetActive(true);

        
        Exit();
    }

    public override void Exit()
    {
        Exit(true);
    }

    /// <summary>
    /// Does nothing once exited is set. Otherwise it passes the current context.state and the fade
    /// choice to the base ExitToState.
    /// </summary>
    public override void Exit(bool fade)
    {
        if (!exited)
        {
            print("Exiting");
            base.ExitToState(context.state, fade);
        }
    }

    public override void ExitToState(MissionState state, bool fade)
    {

        // The true argument includes inactive children, so every particle system under the
        // opponent's hand socket stops emitting.
        var particles = context.Opponent.HandSocket.gameObject.GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < particles.Length; i++)
        {
			var emission = particles[i].emission;
			emission.enabled = false;
        }

        VanHitCollider.gameObject.SetActive(false);
        GMRewrite.canChangeControl = false;
        context.Player.canMove = false;

        AudMgr.FadeMixerVolume(AudMgr.Mixer.MUSIC, AudMgr.GetMinimumVolume, 1);


        // Set before the action is built, because the action calls context.state.Entry().
        context.state = state;
        // The camera, the smoke, the speed stat and the base speed are reset inside the action, so with a fade
        // this happens behind the black screen.
        System.Action action = () => {


            if (storedCameraMode != null)
            {
				CameraRewrite.instance.SetMovementMode(storedCameraMode);
				storedCameraMode = null;
            }

            if (BridgeSmoke) {
                BridgeSmoke.gameObject.SetActive(false);
            }
            context.Opponent.Speed.stat = 0;
            context.Opponent.Speed.SetBaseValue(initialSpeed);
            context.state.Entry();

            // The bridge section is shown again only when both this mission and Mission04Extension
            // report completion. Otherwise it stays as the cinematic left it.
            if (context.MissionCompleted && Mission04Extension.MissionCompleted)
            {
                Debug.Log("TRUE");
                BridgeSection.SetActive(true);
            }
        };

		if (fade)
		{
			Fader.instance.Fade(Color.black, 1f, false, action);
		}
		else
		{
			action();
		}
    }
    
    public override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col);
    }

    /// <summary>
    /// Draws a debug circle in the XZ plane at the given height from 24 segments, each 15 degrees
    /// apart, on the unit circle scaled by radius. The lines are visible only in the editor's scene
    /// view.
    /// </summary>
    void d_DrawCircle(Vector3 origin, float radius)
    {
        float angle = 0;
        float x = Mathf.Sin(Mathf.Deg2Rad * angle);
		float z = Mathf.Cos(Mathf.Deg2Rad * angle);
        var pointA = new Vector3(x, 0, z);
        
        
		for (int i = 0; i < 24; i++) {
            angle = 15 * i;
            
            x = Mathf.Sin(Mathf.Deg2Rad * angle);
			z = Mathf.Cos(Mathf.Deg2Rad * angle);
            var newPoint = new Vector3(x, 0, z);
            Debug.DrawLine(origin + pointA * radius, origin + newPoint * radius);
            pointA = newPoint;
		}
    }
}
