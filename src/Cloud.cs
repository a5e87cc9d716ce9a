using Godot;

/// <summary>
/// A cloud that drifts across the main menu once and is then freed.
/// </summary>
public class Cloud : TextureRect
{
    [Export]
    public float moveOffsetX = 0;
    [Export]
    public float animationTime = 0;

    /// <summary>
    /// Moves the cloud moveOffsetX px to the right (left when negative) over animationTime
    /// seconds, at an even speed.
    /// </summary>
    public void RunAnimation()
    {
        SceneTreeTween tween = CreateTween();
        tween.TweenProperty(this, "rect_position", RectPosition + new Vector2(moveOffsetX, 0), animationTime);
        tween.TweenCallback(this, nameof(AnimationFinished));
    }

    private void AnimationFinished()
    {
        QueueFree();
    }
}
