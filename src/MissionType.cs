/*
 * Mission kinds: race, purse snatch and main mission.
 */
using UnityEngine;

public enum MissionType{
	RACE,
	PURSESNATCH,
	MAINMISSION,
}
