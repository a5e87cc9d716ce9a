/*
 * Lets the player pan and zoom the puzzle images with touch and the mouse wheel, and tells taps
 * apart from gestures. One finger drags the container; two fingers pinch to scale it about its
 * centre and pan it by the moving midpoint; the wheel scales it in 5% steps. Scale stays between
 * minZoom and maxZoom, and position stays within a margin that grows with zoom. When the last
 * finger lifts after neither a drag nor a zoom, ClickSignal is emitted with the point in canvas
 * coordinates, while touchPositions holds each finger's latest position by index.
 */
using System;
using Godot;
using Godot.Collections;

public class ZoomedContainer : Control
{
    [Signal]
    public delegate void ClickSignal(Vector2 clickPosition);

    private float minZoom = 1.0f;
    private float maxZoom = 2.0f;

    private readonly float dragCoefficient = 1.0f;
    private Dictionary<int, Vector2> touchPositions = new Dictionary<int, Vector2>();

    private float lastDragDistance;
    private Vector2 lastMidPoint = new Vector2();
    private bool wasDrag; // did we move container or just touch
    private bool wasZoom; // did we zoom or just touch
    private Vector2 cameraPosBeforeMove;

    public override void _Ready()
    {
        // Deferred so RectSize is final when the pivot is set to the centre, which makes scaling
        // happen about the middle.
        CallDeferred(nameof(UpdateRectPivot));
    }

    private void UpdateRectPivot()
    {
        RectPivotOffset = RectSize / 2;
    }

    public override void _Input(InputEvent inputEvent)
    {
        if (inputEvent is InputEventScreenTouch touch)
        {
            HandleTouchEvent(touch);
        }
        else if (inputEvent is InputEventScreenDrag drag)
        {
            HandleDragEvent(drag);
        }
        else
        {
            // Every other event reaches here; only mouse button events are used.
            HandleMouseScroll(inputEvent);
        }
    }

    private void HandleTouchEvent(InputEventScreenTouch touch)
    {
        if (touch.Pressed)
        {
            touchPositions[touch.Index] = touch.Position;
            wasDrag = false;

            // Reference for deciding whether a later one-finger move counts as a drag.
            cameraPosBeforeMove = RectPosition;
        }
        else
        {
            touchPositions.Remove(touch.Index);
            // Zero means no previous midpoint, so the next pinch does not jump by a stale shift.
            lastMidPoint.x = lastMidPoint.y = 0;
            if (touchPositions.Count == 0 && !wasDrag && !wasZoom)
            {
                // Converts the screen position into canvas coordinates before emitting.
                Vector2 pos = GetCanvasTransform().AffineInverse() * touch.Position;
                EmitSignal(nameof(ClickSignal), pos);
            }

            // wasZoom stays set until every finger is up, so lifting one finger of a pinch never
            // counts as a tap.
            if (touchPositions.Count == 0)
            {
                wasZoom = false;
            }
        }
    }

    private void HandleDragEvent(InputEventScreenDrag drag)
    {
        touchPositions[drag.Index] = drag.Position;
        if (touchPositions.Count == 1)
        {
            SetPositionWithLimits(RectPosition + drag.Relative * RectScale * dragCoefficient);

            if (!wasDrag)
            {
                // Moving more than 20 pixels from where the touch began turns the tap into a drag.
                wasDrag = cameraPosBeforeMove.DistanceTo(RectPosition) > 20;
            }
        }
        else if (touchPositions.Count >= 2)
        {
            Tuple<Vector2, Vector2> touches = GetTwoTouches();
            float distance = touches.Item1.DistanceTo(touches.Item2);

            // The first pinch event only records the distance, so the ratio is never taken against
            // an old lastDragDistance.
            if (!wasZoom)
            {
                wasZoom = true;
            }
            else
            {
                float diff = distance / lastDragDistance;
                // The ratio is limited to 0.7 to 1.3 per event, e.g. a jump in distance from 100
                // to 200 scales by 1.3, not 2.
                diff = Mathf.Min(diff, 1.3f);
                diff = Mathf.Max(diff, 0.7f);
                RectScale *= diff;
                ValidateZoom();
            }

            lastDragDistance = distance;

            Vector2 midPoint = (touches.Item2 + touches.Item1) / 2f;

            if (lastMidPoint != Vector2.Zero)
            {
                Vector2 shift = midPoint - lastMidPoint;
                SetPositionWithLimits(RectPosition + shift * RectScale * dragCoefficient);
            }

            lastMidPoint = midPoint;
        }
    }

    private void HandleMouseScroll(InputEvent inputEvent)
    {
        if (inputEvent is InputEventMouseButton)
        {
            if ((inputEvent as InputEventMouseButton).ButtonIndex == (int) ButtonList.WheelDown)
            {
                RectScale *= new Vector2(0.95f, 0.95f);
            }
            else if ((inputEvent as InputEventMouseButton).ButtonIndex == (int) ButtonList.WheelUp)
            {
                RectScale *= new Vector2(1.05f, 1.05f);
            }

            // Runs for every mouse button, not only the wheel; other buttons just reapply the
            // limits.
            ValidateZoom();
            SetPositionWithLimits(RectPosition);
        }
    }

    public void SetPositionWithLimits(Vector2 newPosition)
    {
        RectPosition = ValidateCameraPosition(newPosition);
    }

    public Vector2 ValidateCameraPosition(Vector2 newPosition)
    {
        int margin = 10;
        // The allowed offset is the margin plus half the extra size added by zoom: at scale 2 and
        // width 800, x stays within ±410; at scale 1, within ±10.
        newPosition.x = Mathf.Min(newPosition.x, margin + (RectScale.x - 1) * RectSize.x * 0.5f);
        newPosition.x = Mathf.Max(newPosition.x, -margin - (RectScale.x - 1) * RectSize.x * 0.5f);

        newPosition.y = Mathf.Min(newPosition.y, margin + (RectScale.y - 1) * RectSize.y * 0.5f);
        newPosition.y = Mathf.Max(newPosition.y, -margin - (RectScale.y - 1) * RectSize.y * 0.5f);

        return newPosition;
    }

    public void ValidateZoom()
    {
        // Only x is checked, and both axes are set to the limit.
        if (RectScale.x > maxZoom)
        {
            RectScale = Vector2.One * maxZoom;
        }
        else if (RectScale.x < minZoom)
        {
            RectScale = Vector2.One * minZoom;
        }
    }

    /// <summary>
    /// Needs at least two entries; returns the first two in the dictionary's enumeration order.
    /// </summary>
    public Tuple<Vector2, Vector2> GetTwoTouches()
    {
        var enumerator = touchPositions.GetEnumerator();
        enumerator.MoveNext();
        Vector2 pos1 = enumerator.Current.Value;
        enumerator.MoveNext();
        Vector2 pos2 = enumerator.Current.Value;
        return Tuple.Create(pos1, pos2);
    }
}
