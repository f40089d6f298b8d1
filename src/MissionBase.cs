/*
 * Holds a mission's type, completion flag and counts, with a static list of missions shared by all
 * instances. SetMissionData loads saved values through the virtual properties, so overrides in
 * subclasses apply.
 */
using UnityEngine;
using System.Collections.Generic;


public class MissionBase : MonoBehaviour, IMission
{
	public MissionType missionType;
	public bool missionCompleted;
	public int completionCount, failureCount;

	/// <summary>
	/// Adding the same mission twice lists it twice, and RemoveMission takes out one entry.
	/// </summary>
	static List<MissionBase> missions = new List<MissionBase> ();

	public static void AddMission(MissionBase mission)
	{
		missions.Add (mission);
	}

	public static void RemoveMission(MissionBase mission)
	{
		missions.Remove (mission);
	}

	public static List<MissionBase> GetMissionList
	{
		get { return missions; }
	}

	public virtual MissionType MissionType
	{
		get { return missionType; }
	}

	public virtual bool MissionCompleted
	{
		get { return missionCompleted; }
		set { missionCompleted = value; }
	}

	public virtual int CompletionCount
	{
		get { return completionCount; }
		set { completionCount = value; }
	}

	public virtual int FailureCount
	{
		get { return failureCount; }
		set { failureCount = value; }
	}

	public void SetMissionData(MissionSave save)
	{
		MissionCompleted = save.completed;
		CompletionCount = save.completionCount;
		FailureCount = save.failureCount;
	}

	/// <summary>
	/// Defaults to the origin; GetPosition returns this virtual value.
	/// </summary>
	public virtual Vector3 position
	{
		get { return Vector3.zero; }
	}

	public Vector3 GetPosition()
	{
		return position;
	}
}
