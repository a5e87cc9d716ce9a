/// <summary>
/// Tells coloring gallery buttons apart from puzzle gallery buttons.
/// </summary>
public enum GalleryButtonType
{
    Coloring,
    Puzzle,
}
