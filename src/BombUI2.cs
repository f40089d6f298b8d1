/*
 * Runs a timed disarm mini-game. Each BombComponents entry cycles its readout through
 * possibleDigits, and pressing its button freezes it, which counts as correct only if the shown
 * digit equals its disarmDigit. StartDisarming shows the graphics and starts ProcessDisarming,
 * which ticks every unstopped component each frame until all are CORRECT or INCORRECT. It then
 * sets result to DISARMED only if every component is CORRECT, otherwise EXPLODED, and hides
 * itself. Callers can yield on the returned coroutine or poll GetResult.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Linq;

public class BombUI2 : MonoBehaviour {

	/// <summary>
	/// Indexed by ComponentState value, so the five entries must stay in enum order: NONE and
	/// NO_MATCH black, MATCH white, CORRECT green, INCORRECT red.
	/// </summary>
	private static Color[] resultColors = { Color.black, Color.black, Color.white, Color.green, Color.red };
	
	private static BombUI2 _instance;
	public static BombUI2 instance { get {
			if(_instance == null) {
				_instance = GameObject.FindObjectOfType<BombUI2>();
			}
			return _instance;
		} set {
			_instance = value;
		} }

	public GameObject background;
	public Sprite[] digitalNumbers;
	public Result result;
	public BombComponents[] components;

	void Awake () {
		if(_instance == null)
			_instance = this;
	}
	

	#region Bomb Component Class
	[System.Serializable]
	public class BombComponents {
		public Button Button;
		public Image Result;
		public Image Readout;
		public float timer { get; set; }
		public float interval;
		[Range(0f, 1f)]public float offset;
		public int[] possibleDigits;
		public int currentDigitIndex { get; set; }
		public int currentDigit;
		public int disarmDigit;
		public bool stopped {get;set;}
		public bool overrideDisarmDigit;
		public bool randomizeOffset;
		public ComponentState state;

		public enum ComponentState { NONE, NO_MATCH, MATCH, CORRECT, INCORRECT }

		/// <summary>
		/// Integer Random.Range excludes its upper bound, so any index of possibleDigits can be
		/// picked; starting timer at offset gives components different first steps.
		/// </summary>
		public void Init() {
			currentDigitIndex = Random.Range(0, possibleDigits.Length);
			currentDigit = possibleDigits[currentDigitIndex];
			if(!overrideDisarmDigit) {
				disarmDigit = possibleDigits[Random.Range(0, possibleDigits.Length)];
			}
			if(randomizeOffset) {
				offset = Random.Range(0f, 1f);
			}
			timer = offset;

			stopped = false;

			SetResultSprite(ComponentState.NONE);
		}

		/// <summary>
		/// While stopped, the digit and state stay frozen but the sprites are still redrawn, which
		/// is how ButtonPress shows CORRECT or INCORRECT.
		/// </summary>
		public void UpdateTick() {
			if(!stopped) {
				timer += Time.deltaTime;

				// With interval 0.5 and offset 0.3, the first step comes after just over 0.2 s and
				// later ones about every 0.5 s, because resetting to 0 drops the overshoot.
				if(timer > interval) {
					timer = 0;
					Increment();
				}

				if(Compare())
					SetComponentState(ComponentState.MATCH);
				else
					SetComponentState(ComponentState.NO_MATCH);
			}
			
			SetReadoutSprite(currentDigit);
			SetResultSprite(state);
		}

		public void Increment() {
			// At the last index this wraps back to index 0.
			currentDigitIndex = (currentDigitIndex + 1) % possibleDigits.Length;
			currentDigit = possibleDigits[currentDigitIndex];
		}

		public bool Compare() {
			return currentDigit == disarmDigit;
		}

		public void SetOffset(float f) {
			// C# % keeps the sign, so -0.25 stays -0.25 while 1.25 becomes 0.25.
			offset = f % 1f;
		}

		public void SetResultSprite(ComponentState state) {
			SetResultSprite(resultColors[(int)state]);
		}

		public void SetResultSprite(Color c) {
			Result.color = c;
		}

		public void SetReadoutSprite(int i) {
			// Indexed by digit value, so digitalNumbers needs an entry for every value in
			// possibleDigits.
			SetReadoutSprite(instance.digitalNumbers[i]);
		}

		public void SetReadoutSprite(Sprite s) {
			Readout.sprite = s;
		}

		public void SetComponentState(ComponentState state) {
			this.state = state;
		}

		public ComponentState GetComponentState() {
			return state;
		}

		public void SetGraphicsActive(bool active) {
			Button.gameObject.SetActive(active);
			Result.gameObject.SetActive(active);
			Readout.gameObject.SetActive(active);
		}
	}
	#endregion



	public enum Result { NONE, PROCESSING, PROCESSED, DISARMED, EXPLODED }

	public Result GetResult() {
		return result;
	}

	public void ToggleGraphics(bool active) {
		background.gameObject.SetActive(active);
		for(int i = 0; i < components.Length; i ++) {
			components[i].SetGraphicsActive(active);
		}
	}

	public Coroutine StartDisarming() {
		result = Result.NONE;
		gameObject.SetActive(true);
		ToggleGraphics(true);
		return StartCoroutine(ProcessDisarming());
	}

	IEnumerator ProcessDisarming() {
		for(int i = 0; i < components.Length; i ++) {
			components[i].Init();
			components[i].SetReadoutSprite(digitalNumbers[components[i].currentDigit]);
			components[i].SetResultSprite(components[i].currentDigit == components[i].disarmDigit ? Color.white : Color.black);
		}
		result = Result.PROCESSING;
		while(result == Result.PROCESSING) {
			for(int i = 0; i < components.Length; i ++) {
				if(!components[i].stopped) {
					components[i].UpdateTick();
				}
			}
			bool finished = components.All(x => x.GetComponentState() == BombComponents.ComponentState.CORRECT || x.GetComponentState() == BombComponents.ComponentState.INCORRECT);
			if(finished) {
				result = Result.PROCESSED;
				Debug.Log("DONE");
			}
			yield return null;
		}
		bool win = components.All(x => x.GetComponentState() == BombComponents.ComponentState.CORRECT);
		if(win) {
			result = Result.DISARMED;
			Debug.Log("WIN");
		}
		else {
			result = Result.EXPLODED;
			Debug.Log("LOSE");
		}
		ToggleGraphics(false);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Freezes component i and judges the digit showing at that moment; ProcessDisarming reads the
	/// new state on its next frame.
	/// </summary>
	public void ButtonPress(int i) {
		components[i].stopped = true;
		if(components[i].Compare()) {
			components[i].SetComponentState(BombComponents.ComponentState.CORRECT);
		}
		else {
			components[i].SetComponentState(BombComponents.ComponentState.INCORRECT);
		}
		components[i].UpdateTick();
	}
}
