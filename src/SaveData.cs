/*
 * Serializable record of player progress (character, controls, score, equipment, missions, stats,
 * accessories, dog unlocks, refill timers, tutorial flags), with MissionSave holding one mission's
 * completion state and counts.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SaveData {
	public int CurrentCharacter;
	public int ControlMethod;
	public int Score;

	public int[] EquippedAccessory, EquippedShirt;
	public float[] BoneButtonTimes;
	public MissionSave[] CompletedMissions;
	public Stat[][] Stats;
	public Accessory[][] Accessories;
	/// <summary>
	/// Stays DateTime.MinValue until something assigns a time.
	/// </summary>
	public DateTime CurrentTime = DateTime.MinValue;

	/// <summary>
	/// Fixed at eight entries each for unlocked and purchased.
	/// </summary>
	public bool[] UnlockedDogs = new bool[8];
	public bool[] PurchasedDogs = new bool[8];
	
	public float HealthRefillTimer;
	public float StaminaRefillTimer;
	public int FreeBonesCount;
	public int TimeOfDay;
	public bool BonusPoints;
	public bool StarterBonusPoints;
	public bool FinishedTutorial;
	public int SpawnPoint = -1;

	public bool tutorialHealthLost;
	public bool tutorialStaminaLost;
}

[Serializable]
public class MissionSave{
	public bool completed;
	public int completionCount;
	public int failureCount;
	public MissionSave(bool completed, int timesCompleted, int timesFailed){
		this.completed = completed;
		completionCount = timesCompleted;
		failureCount = timesFailed;
	}
}
