/*
 * A multiplayer player holding display name, id and avatar URL, constructible only inside its
 * assembly.
 */
namespace GooglePlayGames.BasicApi.Multiplayer
{
    using GooglePlayGames.BasicApi;

    public class Player : PlayGamesUserProfile
    {
        internal Player(string displayName, string playerId, string avatarUrl) : base(displayName, playerId, avatarUrl)
        {
        }
    }
}
