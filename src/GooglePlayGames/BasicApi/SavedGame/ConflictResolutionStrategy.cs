/*
 * Automatic choices for settling a saved-game conflict.
 */
namespace GooglePlayGames.BasicApi.SavedGame {
public enum ConflictResolutionStrategy
{
    UseLongestPlaytime = 0x0, // int 0
    UseOriginal = 0x1, // int 1
    UseUnmerged = 0x2 // int 2
}
}
