/// <summary>
/// Chooses whether puzzle pieces are laid out on the left and right sides or along the bottom.
/// </summary>
public enum PuzzlePlacement
{
    PlacePuzzleLeftAndRight,
    PlacePuzzleBottom,
}
