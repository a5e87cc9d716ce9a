/*
 * Turns a touch press and release into a four-way swipe signal that carries an axis unit vector
 * such as (1, 0) or (0, -1). A press starts a one-shot timer of one second, and the release counts
 * only while that timer still runs. The drag must also travel at least 50 pixels and point close
 * to an axis. An optional detection rectangle limits where swipes may start.
 */
using Godot;

public class SwipeDetector : Node2D
{
    [Signal]
    public delegate void SwipedSignal(Vector2 direction);

    /// <summary>
    /// Upper bound on |x| + |y| of the normalized direction, which is 1 on an axis and about 1.414
    /// at 45 degrees, so 1.3 accepts only directions within roughly 22 degrees of an axis.
    /// </summary>
    private float maxDiagonalSlope = 1.3f;
    private float minSwipeLength = 50;
    private Timer timer;
    private Vector2 swipeStartPosition;
    private Vector2 swipeDirection;
    private Rect2 detectionRect;

    public override void _Ready()
    {
        timer = GetNode<Timer>("Timer");
        timer.OneShot = true;
        timer.WaitTime = 1f; // 1 second to detect swipe
    }

    public void SetDetectionRect(Rect2 rect)
    {
        detectionRect = rect;
    }

    private void StartDetection(Vector2 position)
    {
        // A rectangle with near-zero area, including the default empty one, means presses are
        // accepted anywhere.
        if (detectionRect.Area > 0.01f && !detectionRect.HasPoint(position))
        {
            return;
        }
        swipeStartPosition = position;
        // Each press restarts the timer, which resets the one-second window.
        timer.Start();
    }

    private void EndDetection(Vector2 position)
    {
        timer.Stop();
        Vector2 direction = position - swipeStartPosition;

        if (direction.Length() < minSwipeLength)
        {
            return;
        }

        direction = direction.Normalized();
        float absX = Mathf.Abs(direction.x);
        float absY = Mathf.Abs(direction.y);
        // Example: a drag of (100, 30) normalizes to about (0.958, 0.287), whose sum of 1.245
        // passes and emits (1, 0); a drag of (100, 50) sums to about 1.342 and is rejected.
        if (absX + absY >= maxDiagonalSlope)
        {
            return;
        }

        if (absX > absY)
        {
            swipeDirection.x = System.Math.Sign(direction.x);
            swipeDirection.y = 0;
        }
        else
        {
            swipeDirection.x = 0;
            // Screen y grows downward, so a downward swipe emits (0, 1).
            swipeDirection.y = System.Math.Sign(direction.y);
        }
        EmitSignal(nameof(SwipedSignal), swipeDirection);
    }

    private void HandleTouchEvent(InputEventScreenTouch touch)
    {
        if (touch.Pressed)
        {
            StartDetection(touch.Position);
        }
        else if(!timer.IsStopped())
        {
            EndDetection(touch.Position);
        }
    }

    public override void _Input(InputEvent inputEvent)
    {
        base._Input(inputEvent);

        if (inputEvent is InputEventScreenTouch touch)
        {
            HandleTouchEvent(touch);
        }
    }
}
