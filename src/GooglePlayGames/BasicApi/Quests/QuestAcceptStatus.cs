/*
 * Outcomes of accepting a quest: 0 is success and each nonzero value names a distinct failure
 * reason.
 */
namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// Quest accept status.
    /// </summary>
    public enum QuestAcceptStatus
    {
        Success = 0,

        BadInput = 1,

        InternalError = 2,

        NotAuthorized = 3,

        Timeout = 4,

        QuestNoLongerAvailable = 5,

        QuestNotStarted = 6
    }
}
