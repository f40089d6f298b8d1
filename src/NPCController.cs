using UnityEngine;
using System.Linq;

// All controllers shall inherit from the entity class
public class NPCController : Entity{
    private const float FarAwayThreshold = 275f;
    public bool activeWhenFarAway;

    public AudioClip bark;

    /// <summary>
    /// The previous walk/run speed
    /// </summary>
    private float prevSpeed = 0.0f;

    public Transform LeftHeadIKTarget;
    public Transform RightHeadIKTarget;

    public bool LerpSpeed = true;

    /// <summary>
    /// Initializes the NPC
    /// </summary>
	void Start(){
        // Animator warnings are silenced for every NPC, including parameters it lacks, so a
        // misspelled parameter name fails without a log line.
        anim.logWarnings = false;

        // Only NPCs that stop updating when far away may also stop animating off screen; the
        // others keep their pose current.
        if (!activeWhenFarAway) {
			anim.cullingMode = AnimatorCullingMode.CullCompletely;
		}
    }

    /// <summary>
    /// Updates the NPC Movement and animation
    /// </summary>
	public override void UpdateEntity(){
		// Do not allow the NPC to update if too far away, optimization purposes
		if(!activeWhenFarAway && GMRewrite.currentCharacter != null && Vector3.Distance(GMRewrite.currentCharacter.transform.position,transform.position) >= FarAwayThreshold){
			// Skipping the update also skips Animate, so a far NPC keeps its last animator Speed
			// and Direction until the player comes within 275 units.
			return;
		}

        if (movement != null) {
			movement.Move (this);
		}
		Animate ();
	}

    /// <summary>
    /// Animates the NPC
    /// </summary>
    private void Animate(){
        if (LerpSpeed) {
			// Speed is scaled to 0..2, so full speed maps to 2 and half speed to 1; smoothing runs
			// at five times the frame time.
			float actSpeed = Mathf.Lerp (prevSpeed, Speed.currentValue/Speed.maxValue*2, Time.deltaTime*5);
			// Values above 0.1 are rounded up to whole steps, e.g. 0.4 becomes 1 and 1.2 becomes
			// 2, so the animator sees 0, 1 or 2 only.
			anim.SetFloat ("Speed", (actSpeed > 0.1f) ? Mathf.CeilToInt(actSpeed) : 0);
			prevSpeed = actSpeed;
		} else {
			anim.SetFloat ("Speed", Mathf.Lerp (prevSpeed, Speed.currentValue / Speed.maxValue * 2f, Time.deltaTime));
			// Here the stored value is the raw target, not the smoothed one, so each frame blends
			// from the last target rather than the last shown value.
			prevSpeed = Speed.currentValue / Speed.maxValue * 2f;
		}
        anim.SetFloat("Direction", direction);
        if (jumping) anim.SetTrigger("Jump");
	}

    public override void Footstep() {
        
    }

    // Stops NPC and puts them into idle
    public void CancelEverything(bool canMove)
    {
        SetMovement(MovementBase.CreateIdle());
        StopAllCoroutines();
        anim.SetTrigger("ResetAnimations");
        sprinting = running = walking = reverse = false;
        // Rounds stamina down to a whole multiple of statValue, e.g. 7.5 with statValue 2 becomes
        // 6; statValue must not be zero.
        Stamina.currentValue = Mathf.Floor(Stamina.currentValue / Stamina.statValue) * Stamina.statValue;
        Speed.currentValue = 0f;
        // Played after the reset trigger so the base layer is forced to Idle at once, whatever
        // state the trigger leaves it in.
        anim.Play("Idle", anim.GetLayerIndex("Base Layer"));
        this.canMove = canMove; 
    }
}
