/// <summary>
/// Numbers the game modes from 1 to 8, so no mode has the value 0.
/// </summary>
public enum GameTypeEnum
{
    memory = 1,
    itemMatching = 2,
    shapeMatching = 3,
    puzzle = 4,
    coloring = 5,
    findOnMap = 6,
    travel = 7,
    differences = 8
}
