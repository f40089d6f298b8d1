using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//Controls the interface that appears during the bomb-disarming event in Downtown
public class BombUI : MonoBehaviour
{
	[System.Serializable]
	public class BombInterfaceComponent
	{
		public Button button; //Upon pressing this button, the active bomb interface scroll will end
		public Image result; //Indicates whether or not the chosen scroll landed on the right number
		public Image readout; //Cycles through numbers to indicate a potential control into which the player can intervene
		public List<Sprite> digitCycle; //Custom-generated loop of numbers, with the correct answer at the beginning
		public int possibleDigits; //The number of possible numbers to be used for the interface
		public float interval; //The amount of time between the cycles of the numbers
		public float timer; //Countdown until the icon for the readout advances to the next number
		public bool stopped; //The button has been pressed and the readout no longer cycles
	}

	public GameObject background;

	public Sprite[] digitalNumbers;

	public BombInterfaceComponent[] components;

	public Vector3[] disarmCodes;

	public Vector3[] possibleDigits;

	public Vector3[] intervals;
	public GameObject innerContainer;

	public Mission05Extension missionExtension;

	bool processing;

	bool disarmed;

	void Start ()
	{
	}


	public bool GetProcessing ()
	{
		return processing;
	}

	// Update is called once per frame
	void Update ()
	{
		// Only components 0, 1 and 2 are checked, so at least three components are required.
		if (components [0].stopped && components [1].stopped && components [2].stopped) {
			if (!processing)
			{
				processing = true;
				StartCoroutine (ProcessOutcome ());
			}
			// stop the scrolls and process whether the bomb is diffused
		}
		else
		{
			for (int i = 0; i < components.Length; i++) {
				components [i].timer -= Time.deltaTime;
				if (!components [i].stopped && components [i].timer <= 0f) {
					// Steps to the next digit in digitCycle and wraps to index 0 after
					// possibleDigits - 1.
					components [i].readout.sprite = components [i].digitCycle [components [i].digitCycle.IndexOf (components [i].readout.sprite) < components [i].possibleDigits - 1 ? components [i].digitCycle.IndexOf (components [i].readout.sprite) + 1 : 0];
					// Index 0 holds the correct code, so result shows white only while it is
					// displayed. BombButton treats white as a hit.
					components[i].result.color = (components [i].digitCycle.IndexOf (components [i].readout.sprite) == 0) ? Color.white : Color.black;
					components [i].timer = components [i].interval;
				}
			}
		}
	}



	void OnEnable ()
	{
		for (int i = 0; i < components.Length; i++) {
			innerContainer.SetActive(true);
			background.SetActive(true);
			components [i].stopped = false;
			components[i].button.interactable = true;
			// Row is chosen by bombComplete, so difficulty rises per bomb. x, y and z hold the
			// values for components 0, 1 and 2.
			components[i].interval = intervals [Mathf.FloorToInt (missionExtension.bombComplete)] [i];
			components [i].possibleDigits = Mathf.RoundToInt(possibleDigits[missionExtension.bombComplete][i]);
			List<Sprite> unusedDigits = new List<Sprite>();

			processing = false;

			//we first generate a list of digits, with the number of possible digits corresponding to the increasing difficulty of disarming
			unusedDigits.AddRange (digitalNumbers);
			for (int j = 0; j < components [i].possibleDigits; j++) {
				// Entry 0 is the disarm code and the rest are random picks. Removing each pick
				// from unusedDigits keeps digits in a cycle unique. possibleDigits must not exceed
				// digitalNumbers.Length.
				components[i].digitCycle.Add(unusedDigits [Mathf.RoundToInt (j == 0 ? disarmCodes[missionExtension.bombComplete] [i] : Random.Range (0, unusedDigits.Count))]);
				unusedDigits.Remove (components[i].digitCycle [j]);
			}

			components [i].readout.sprite = components [i].digitCycle [Random.Range (0, components [i].possibleDigits)];
			components [i].result.color = components [i].digitCycle.IndexOf (components [i].readout.sprite) == 0 ? Color.white : Color.black;

			components [i].timer = components [i].interval * Random.Range (0.01f, 0.99f); //stagger the start of the numbers
		}
	}

	public bool GetDisarmed()
	{
		return disarmed;
	}

	IEnumerator ProcessOutcome ()
	{
		// Only a stop on the correct digit in all three readouts counts as disarmed.
		if (components [0].result.color == Color.green && components [1].result.color == Color.green && components [2].result.color == Color.green) {
			//increase the time
			missionExtension.timer += 20;
			InputController.instance.CenterScreenText.text = "CLEAR";
			disarmed = true;
		} else {
			InputController.instance.CenterScreenText.text = "FAIL";
			disarmed = false;
		}
		yield return new WaitForSeconds (1f);
		
		for (int i = 0; i < components.Length; i++) {
			components[i].result.color = Color.black;
			// OnEnable appends to digitCycle, so it must be emptied here or the next bomb's cycle
			// would keep old digits.
			components[i].digitCycle.Clear();
		}

		InputController.instance.CenterScreenText.text = string.Empty;

		SkinnedMeshRenderer[] smr = GMRewrite.currentCharacter.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (SkinnedMeshRenderer s in smr) {
			s.enabled = true;
		}

		innerContainer.SetActive(false);
		background.SetActive (false);

		CameraRewrite.instance.SetTarget(GMRewrite.currentCharacter.transform);
		CameraRewrite.instance.GetComponent<Camera>().orthographicSize = 15;

		if (!disarmed) {
			missionExtension.explosions [0].Emit (3);
			GMRewrite.currentCharacter.GetComponent<PlayerController> ().FallOver (Random.Range (0, 2));
			yield return new WaitForSeconds (1f);
		}

		//NPC Sniffers go away
		missionExtension.sniffTargets [missionExtension.bombComplete].gameObject.SetActive(false);

		missionExtension.bombIndicators[missionExtension.bombComplete].gameObject.SetActive(false);
		// Incremented only after the current sniff target and indicator are hidden. sniffTargets
		// then needs one more entry than there are bombs for the next activation.
		missionExtension.bombComplete++;

		InputController.instance.DigButton.interactable = false;
		missionExtension.controlTray.SetActive (true);
			GMRewrite.canChangeControl = true;
		missionExtension.sniffTargets[missionExtension.bombComplete].gameObject.SetActive(true);

		// Drops the used explosion so explosions[0] belongs to the next bomb.
		missionExtension.explosions.RemoveAt (0);

		// Re-enabling later runs OnEnable, which rebuilds every cycle for the new bomb.
		this.gameObject.SetActive (false);
	}

	public void BombButton (int i)
	{

		components [i].stopped = true;

		// White at the moment of pressing means the correct digit was showing; each hit adds 10 to
		// the mission timer.
		if (components [i].result.color == Color.white) {
			components [i].result.color = Color.green;
			missionExtension.timer += 10;
		} else
			components [i].result.color = Color.red;

		components [i].button.interactable = false;
	}
}
