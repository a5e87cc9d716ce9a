using Godot;

/// <summary>
/// The main menu's truck button; its animation drives it a little forward and back.
/// </summary>
public class TruckButton : TextureButton
{
    public void RunAnimation()
    {
        Vector2 startPosition = RectPosition;
        SceneTreeTween tween = CreateTween().SetTrans(Tween.TransitionType.Sine);
        tween.TweenProperty(this, "rect_position", startPosition + new Vector2(30, 0), 0.4f);
        tween.TweenProperty(this, "rect_position", startPosition, 0.4f);
    }
}
