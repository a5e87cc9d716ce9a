using Godot;

/// <summary>
/// The game's logo on the main menu.
/// </summary>
public class AppLogo : TextureRect
{
    /// <summary>
    /// Pops the logo in: it grows from almost nothing, and the Back transition overshoots before
    /// settling at full size.
    /// </summary>
    public void RunAnimation()
    {
        RectScale = 0.01f * Vector2.One;
        CreateTween().SetEase(Tween.EaseType.Out).SetTrans(Tween.TransitionType.Back).TweenProperty(this, "rect_scale", Vector2.One, 0.6f);
    }
}
