namespace GooglePlayGames.BasicApi {
  /// <summary>
  /// Where a leaderboard should start when it is shown.
  /// </summary>
  public enum LeaderboardStart
  {
    /// <summary>
    /// Starts at 1, so the default value 0 matches no named member.
    /// </summary>
    TopScores = 0x1,

    PlayerCentered = 0x2,
  }

}
