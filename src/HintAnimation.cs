/*
 * Moves every SingleHintAnimation child from its home position to a target point at a fixed speed,
 * all at once, and switches each one to its idle animation on arrival. The control hides itself
 * five seconds after the motion ends. Only one tween is held at a time: a new start is ignored
 * while a tween is running, and StopHintAnimationAndHide kills it.
 */
using Godot;
using Godot.Collections;

public class HintAnimation : Control
{
    private readonly float velocity = 160; //pixels for second
    private SceneTreeTween hintTween;

    public override void _Ready()
    {
    }

    public void StartHintAnimation(Vector2 destination)
    {
        // A hint already moving is left to finish instead of restarting.
        if (hintTween != null && hintTween.IsValid() && hintTween.IsRunning())
        {
            return;
        }

        Visible = true;

        // Kills the previous tween, such as a pending five-second hide, so it cannot hide the new
        // hint.
        hintTween?.Kill();
        // Parallel, so each child's move and callback run together rather than one after another.
        hintTween = CreateTween().SetParallel(true);
        hintTween.Connect("finished", this, nameof(HintAnimationFinished));

        foreach (var child in GetChildren())
        {
            SingleHintAnimation hintAnimation = child as SingleHintAnimation;
            if (hintAnimation != null)
            {
                hintAnimation.SetStartPosition();
                hintAnimation.PlayMoveAnimation();
                // Duration grows with distance, e.g. 320 pixels at 160 pixels per second takes 2
                // seconds.
                float time = CalculateTime(hintAnimation.GetStartPosition(), destination);
                hintTween.TweenProperty(hintAnimation, "rect_position", destination, time);
                // The delay equals the move time, so the idle animation starts as the child
                // arrives.
                hintTween.TweenCallback(hintAnimation, nameof(SingleHintAnimation.PlayIdleAnimation)).SetDelay(time);
            }
        }
    }

    public void StopHintAnimationAndHide()
    {
        Visible = false;
        hintTween?.Kill();
    }

    private void HintAnimationFinished()
    {
        // Disconnected before the tween is replaced; the new tween only carries the delayed hide.
        hintTween.Disconnect("finished", this, nameof(HintAnimationFinished));
        hintTween.Stop();
        hintTween = CreateTween();
        hintTween.TweenCallback(this, nameof(HideControl)).SetDelay(5);
    }

    private void HideControl()
    {
        Visible = false;
    }

    private float CalculateTime(Vector2 start, Vector2 destination)
    {
        float distance = destination.DistanceTo(start);
        float time = distance / velocity;
        return time;
    }
}
