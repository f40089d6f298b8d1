/*
 * Mission marker that registers itself on Awake and unregisters on OnDestroy. It forwards mission
 * type, completion state and trigger entries to a shared MissionContext, and shows its ring only
 * while no mission is running.
 */
using UnityEngine;

public class MissionRehost : MissionBase {
	public MissionContext context;
	public GameObject RaceRing;
	public override MissionType MissionType { get { return context.MissionType; } }

	public override bool MissionCompleted {
		get { return context.MissionCompleted; }
		set { context.MissionCompleted = value; }
	}

	public override int CompletionCount {
		get { return context.CompletionCount; }
		set { context.CompletionCount = value; }
	}

	void Awake() {
		AddMission (this);
		// This is captured once, so position keeps reporting the spawn point even if the object
		// later moves.
		initialPosition = transform.position;
	}

	void Update()
	{
		if (RaceRing.activeSelf != (GMRewrite.currentMission == null))
			RaceRing.SetActive (GMRewrite.currentMission == null);
	}

	public Vector3 initialPosition = Vector3.zero;
	public override Vector3 position { get { return initialPosition; } }

	public void OnTriggerEnter(Collider col) { context.OnTriggerEnter(col); }

	void OnDestroy() { RemoveMission (this); }
}
