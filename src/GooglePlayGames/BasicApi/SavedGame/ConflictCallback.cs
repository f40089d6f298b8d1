/*
 * Handler for a saved-game conflict; it gets a resolver plus the metadata and data of both
 * versions.
 */
namespace GooglePlayGames.BasicApi.SavedGame {
public delegate void ConflictCallback(IConflictResolver resolver,
        ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged,
        byte[] unmergedData);
}
