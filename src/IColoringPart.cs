/// <summary>
/// Declares a colorable part that has an integer id and a color stored as an int.
/// </summary>
public interface IColoringPart
{
    int GetPartId();

    int GetColor();

    void SetColor(int color);
}
