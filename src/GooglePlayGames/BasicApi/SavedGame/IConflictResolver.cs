/*
 * Lets a conflict handler pick which saved-game metadata wins.
 */
namespace GooglePlayGames.BasicApi.SavedGame {
public interface IConflictResolver
{
    void ChooseMetadata(ISavedGameMetadata chosenMetadata);
}
}
