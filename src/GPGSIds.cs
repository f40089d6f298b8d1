/// <summary>
/// Holds the Google Play Games identifiers as string constants: one leaderboard and 22
/// achievements. Callers such as SocialWrapper.GrantAchievement can pass one of these fields
/// instead of repeating a literal. The fields are const, so each value is copied into the calling
/// code at compile time, and changing one means rebuilding its callers. Their order carries no
/// meaning. A new achievement or leaderboard needs only a new constant here. It must match the
/// identifier the service expects, or reporting against it will not find the entry.
/// </summary>
public static class GPGSIds
{
	public const string achievement_faulty_building = "ACHIEVEMENT_ID_FAULTY_BUILDING";
	public const string achievement_unlocked_marley = "ACHIEVEMENT_ID_UNLOCKED_MARLEY";
	public const string achievement_unlock_pump = "ACHIEVEMENT_ID_UNLOCK_PUMP";
	public const string achievement_mission_7 = "ACHIEVEMENT_ID_MISSION_7";
	public const string achievement_mission_8 = "ACHIEVEMENT_ID_MISSION_8";
	public const string leaderboard_who_got_em = "LEADERBOARD_ID_WHO_GOT_EM";
	public const string achievement_mission_6 = "ACHIEVEMENT_ID_MISSION_6";
	public const string achievement_find_lucky = "ACHIEVEMENT_ID_FIND_LUCKY";
	public const string achievement_unlock_gus = "ACHIEVEMENT_ID_UNLOCK_GUS";
	public const string achievement_unlock_sgt_frank = "ACHIEVEMENT_ID_UNLOCK_SGT_FRANK";
	public const string achievement_unlock_bentley = "ACHIEVEMENT_ID_UNLOCK_BENTLEY";
	public const string achievement_graffiti_catcher = "ACHIEVEMENT_ID_GRAFFITI_CATCHER";
	public const string achievement_unlock_chloe = "ACHIEVEMENT_ID_UNLOCK_CHLOE";
	public const string achievement_mission_1 = "ACHIEVEMENT_ID_MISSION_1";
	public const string achievement_mission_2 = "ACHIEVEMENT_ID_MISSION_2";
	public const string achievement_mission_4 = "ACHIEVEMENT_ID_MISSION_4";
	public const string achievement_mission_5 = "ACHIEVEMENT_ID_MISSION_5";
	public const string achievement_find_domo = "ACHIEVEMENT_ID_FIND_DOMO";
	public const string achievement_find_oasis = "ACHIEVEMENT_ID_FIND_OASIS";
	public const string achievement_first_drag_race_win = "ACHIEVEMENT_ID_FIRST_DRAG_RACE_WIN";
	public const string achievement_unlock_the_south_island = "ACHIEVEMENT_ID_UNLOCK_THE_SOUTH_ISLAND";
	public const string achievement_catch_the_purse_snatcher = "ACHIEVEMENT_ID_CATCH_THE_PURSE_SNATCHER";
	public const string achievement_mission_3 = "ACHIEVEMENT_ID_MISSION_3";
}
