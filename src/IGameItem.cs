/// <summary>
/// Declares an item that can be hit-tested against a point and may or may not be draggable.
/// </summary>
public interface IGameItem
{
    bool IsPointInside(Godot.Vector2 point);

    bool CanBeDragged();
}
