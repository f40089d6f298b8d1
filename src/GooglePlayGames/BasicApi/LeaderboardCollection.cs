/*
 * Public is pinned to 1, so Social follows as 2.
 */
namespace GooglePlayGames.BasicApi {
public enum LeaderboardCollection
{
    Public = 0x1,
    Social
}
}
