/*
 * Help overlay that hides itself when its child button is pressed and hit-tests against its global
 * rectangle.
 */
using Godot;

public class ColoringHelpWindow : TextureRect
{
    public override void _Ready()
    {
        GetNode<Button>("Button").Connect("pressed", this, "CloseWindow");
    }

    private void CloseWindow() {
        Visible = false;
    }

    public bool IsPointInside(Vector2 point) {
        return GetGlobalRect().HasPoint(point);
    }
}
