/*
 * Outcomes of claiming a quest milestone: 0 is success, and 1 to 6 each name a failure, including
 * an already-claimed milestone.
 */
namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// Quest claim milestone status.
    /// </summary>
    public enum QuestClaimMilestoneStatus
    {
        Success = 0,

        BadInput = 1,

        InternalError = 2,

        NotAuthorized = 3,

        Timeout = 4,

        MilestoneAlreadyClaimed = 5,

        MilestoneClaimFailed = 6
    }

}
