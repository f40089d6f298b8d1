/*
 * Milestone progress stages, numbered 1 to 4 and ending with the claimed state.
 */
namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// Milestone state.
    /// </summary>
    public enum MilestoneState
    {
        NotStarted = 1,

        NotCompleted = 2,

        CompletedNotClaimed = 3,

        Claimed = 4
    }

}
