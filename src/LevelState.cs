/// <summary>
/// Build indices of the gameplay scenes. Free roam is scene 5 (the tutorial loads it when done);
/// no script loads the mini race or king of the hill, so they follow it as 6 and 7.
/// </summary>
public enum LevelState
{
    FREEROAM = 5,
    MINI_RACE = 6,
    KING_OF_THE_HILL = 7
}
