/*
 * One hint sprite. It remembers its layout position from _Ready as home, is sent back there before
 * each hint, and switches its child AnimatedSprite between "move" and "idle", each restarted from
 * the first frame.
 */
using Godot;

public class SingleHintAnimation : Control
{
    private AnimatedSprite animation;
    private Vector2 controlStartPosition;

    public override void _Ready()
    {
        animation = GetNode<AnimatedSprite>("Animation");
        controlStartPosition = RectPosition;
    }

    public void SetStartPosition()
    {
        RectPosition = controlStartPosition;
    }

    public Vector2 GetStartPosition()
    {
        return controlStartPosition;
    }

    public void PlayMoveAnimation()
    {
        animation.Play("move");
        animation.Frame = 0;
    }

    public void PlayIdleAnimation()
    {
        animation.Play("idle");
        animation.Frame = 0;
    }
}
