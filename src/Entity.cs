/*
 * Base for moving characters: it lazily caches its CharacterController, Animator and AudioSource,
 * carries upgradable stats, and each frame hands itself to its assigned MovementBase through the
 * overridable UpdateEntity. Sprinting is a coroutine that spends one stamina step over
 * Endurance.maxValue seconds while the sprint flags are set, then rounds stamina down to a whole
 * step. Footstep and Bark are empty hooks for subclasses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unity adds a CharacterController when this component is added, so ccont normally finds one.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public abstract class Entity : MonoBehaviour {
	
	public string EntityName;
	
	[SerializeField]
	CharacterController _ccont;
	Animator _anim;
	AudioSource _src;
	
	[SerializeField]
	private int characterID;

	public int equippedAccessory;
	public int equippedShirt;
	
	public Transform HandSocket;
	public MovementBase movement;
	
	public float direction;
	bool _walking;
	public bool running;
	public bool reverse;
	public bool sprinting;
	public bool jumping;
	public bool inAir;
	public bool catchBaddie;
	public bool catchObject;
	
	public LayerMask GroundLayerCheck;
	public float LocalGravity = -9.8f;
	
	public float initialDeadZone = 1.5f;
	public float initialPatrolOffset = 1.5f;

	/// <summary>
	/// Each stat has a base value, max level 4 and a per-level step at level 0; with no multiplier,
	/// Health resets to 10 and Stamina to 100.
	/// </summary>
	public Stat Health = new Stat(10, 4).SetValues(5f, 0).SetName ("Health").SetPrice (2500);
	public Stat Speed = new Stat(17.5f, 4).SetValues(2.5f, 0).SetName ("Speed").SetPrice (2500);
	public Stat Sprint = new Stat(1.5f, 4).SetValues (1.5f, 0).SetName ("Turbo").SetPrice(2500);
	public Stat Stamina = new Stat(100, 4).SetValues (25f, 0).SetName ("Stamina").SetPrice(2500);
	public Stat Endurance = new Stat(5f, 4).SetValues (1f, 0).SetName ("Endurance").SetPrice(2500);
	public Stat Agility = new Stat (90f, 4).SetValues (12f, 0).SetName ("Agility").SetPrice (2500);
	public Stat Jump = new Stat (5f, 4).SetValues(1.5f, 0).SetName ("Jump").SetPrice (2500);

	public bool canMove = true;
	public bool allowSpecialInteractions = true;
	
	public Vector2 barkAnimOffsets = new Vector2(0f, 0.3f);
	
	public CharacterController ccont {
		get {
			if(_ccont == null)
			{
				_ccont = GetComponent<CharacterController>();
			}
			return _ccont;
		}
	}
	public Animator anim
	{
		get
		{
			if(_anim == null)
			{
				_anim = GetComponent<Animator>();
			}
			return _anim;
		}
	}
	public AudioSource aud
	{
		get
		{
			if(_src == null)
			{
				_src = GetComponent<AudioSource>();
			}
			return _src;
		}
		set
		{
			_src = value;
		}
	}
	
	public int GetEntityID()
	{
		return characterID;
	}
	
	public GameObject accessoryReference { get; set; }
	
	public GameObject shirtReference { get; set; }
	
	public bool walking { get { return _walking; } set { _walking = value; } }

	public Vector3 movementVector { get; set; }

	/// <summary>
	/// Refused while the Animator's Laying flag is set, when speed is effectively zero, or with
	/// less than one full stamina step.
	/// </summary>
	public void StartSprint()
	{
		if(anim.GetBool("Laying"))
		{
			return;
		}
		if(Speed.currentValue > 0.001f && Stamina.currentValue >= Stamina.statValue)
		{		
			StartCoroutine (_sprint());
		}
	}
	
	IEnumerator _sprint()
	{
		walking = true;
		running = true;
		sprinting = true;
		float progress = 0;
		float oldStamina = Stamina.currentValue;
		// One step is drained; with Stamina 100 and step 25 the target is 75.
		float newStamina = Stamina.currentValue - Stamina.statValue;
		while(progress < 1f)
		{
			Stamina.currentValue = Mathf.Lerp (oldStamina, newStamina, progress / 1f);
			// progress reaches 1 after Endurance.maxValue seconds, e.g. 5 seconds with base 5 at
			// level 0.
			progress += 1f / Endurance.maxValue * Time.deltaTime;
			yield return null;
		}
		// The last lerp runs with progress just under 1, leaving e.g. 75.3; flooring to a whole
		// number of steps gives 75.
		Stamina.currentValue = Mathf.Floor (Stamina.currentValue / Stamina.statValue) * Stamina.statValue;
		// walking is left true after the sprint ends.
		sprinting = false;
		running = false;
	}
		
	public void SetMovement(MovementBase move)
	{
		movement = move;
	}
	
	/// <summary>
	/// GetComponentsInChildren without arguments skips inactive objects, so their renderers keep
	/// their state.
	/// </summary>
	public void SetRenderers(bool b)
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach(Renderer renderer in renderers)
		{
			renderer.enabled = b;
		}
		renderers = null;
	}

	// Use this for initialization
	void Awake () {
		// Only these three stats get currentValue filled from their maximum here.
		Health.ResetStats ();
		Stamina.ResetStats ();
		Jump.ResetStats ();
	}

	// Update is called once per frame
	void Update () {
		UpdateEntity();
	}
	
	/// <summary>
	/// Needs movement assigned, through SetMovement or the Inspector, before the first Update.
	/// </summary>
	public virtual void UpdateEntity() {
		movement.Move (this);
	}
	
	#region helper functions
	
	/// <summary>
	/// The coroutine runs on this entity, so it stops when this GameObject is deactivated or
	/// destroyed.
	/// </summary>
	public void LaunchCoroutine(IEnumerator c)
	{
		StartCoroutine(c);
	}
	
	#region virtual methods
	public virtual void Footstep()
	{
		
	}
	
	public virtual void Bark()
	{
		
	}
	
	#endregion
	
	#endregion
}
