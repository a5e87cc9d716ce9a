using Godot;

/// <summary>
/// The main menu's crane button; its animation lifts it a little and lets it down.
/// </summary>
public class CraneButton : TextureButton
{
    public void RunAnimation()
    {
        Vector2 startPosition = RectPosition;
        SceneTreeTween tween = CreateTween().SetTrans(Tween.TransitionType.Sine);
        tween.TweenProperty(this, "rect_position", startPosition + new Vector2(0, -20), 0.4f);
        tween.TweenProperty(this, "rect_position", startPosition, 0.4f);
    }
}
