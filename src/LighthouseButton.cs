using Godot;

/// <summary>
/// The main menu's lighthouse button; its animation is a short pulse.
/// </summary>
public class LighthouseButton : TextureButton
{
    public void RunAnimation()
    {
        SceneTreeTween tween = CreateTween().SetTrans(Tween.TransitionType.Sine);
        tween.TweenProperty(this, "rect_scale", Vector2.One * 1.1f, 0.3f);
        tween.TweenProperty(this, "rect_scale", Vector2.One, 0.3f);
    }
}
