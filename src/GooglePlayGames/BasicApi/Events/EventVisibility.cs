namespace GooglePlayGames.BasicApi.Events {
  /// <summary>
  /// Event visibility.
  /// </summary>
  public enum EventVisibility {
    /// <summary>
    /// Numbered from 1, so default(EventVisibility) is not a named member.
    /// </summary>
    Hidden = 1,

    Revealed = 2
  }

}
