/*
 * Pans and zooms the map camera from touch and mouse input: one finger pans, two fingers
 * pinch-zoom and pan by their midpoint, and the wheel zooms. Zoom stays between minZoom and
 * maxZoom, and position stays within the limits from SetCameraLimits. Lifting the last finger
 * after neither a drag nor a zoom emits ClickOnMapSignal with the point in canvas coordinates.
 * ZoomChangedSignal fires when the clamped zoom differs from its value before the change. In Godot
 * 3, a larger Zoom shows more of the map.
 */
using Godot;
using System;
using System.Collections.Generic;

public class MapCamera : Camera2D {
    [Signal]
    public delegate void ClickOnMapSignal (Vector2 clickPosition);

    [Signal]
    public delegate void ZoomChangedSignal ();

    /// <summary>
    /// The largest zoom, meaning the furthest out; CalculateMaxZoom sets it from the map and screen
    /// sizes.
    /// </summary>
    private float maxZoom;
    private float minZoom = 0.3f;

    private readonly float dragCoefficient = 1.4f;

    private Godot.Collections.Dictionary<int, Vector2> touchPositions = new Godot.Collections.Dictionary<int, Vector2>();
    private float lastDragDistance;
    private Vector2 lastMidPoint;

    private bool wasDrag = false;
    private bool wasZoom = false;
    private Vector2 cameraPosBeforeMove;

    /// <summary>
    /// ValidateCameraPosition clamps against these, so SetCameraLimits is expected to run before
    /// the first move.
    /// </summary>
    private float leftLimit = -1000000;
    private float rightLimit = -1000000;
    private float topLimit = -1000000;
    private float bottomLimit = -1000000;

    /// <summary>
    /// Zoom.x before the latest change. ValidateZoomWithSignal compares against it, so every caller
    /// stores it before changing Zoom.
    /// </summary>
    private float prevZoom = 1;

    public override void _Ready() {
        CalculateMaxZoom();
    }

    public void CalculateMaxZoom() {
        // Example: a 1280×720 screen gives 2800/1280×0.9 ≈ 1.97 and 1600/720×0.9 = 2.0, so maxZoom
        // ≈ 1.97 and the view can widen to 90% of the map width.
        float quotientX = MapConfig.mapWidth / Utils.GetScreenWidth() * 0.9f;
        float quotientY = MapConfig.mapHeight / Utils.GetScreenHeight() * 0.9f;
        maxZoom = Mathf.Min(quotientX, quotientY);
    }

    public override void _UnhandledInput(InputEvent inputEvent) {
        if (inputEvent is InputEventScreenTouch touch) {
            HandleTouchEvent(touch);
        } else if (inputEvent is InputEventScreenDrag drag) {
            HandleDragEvent (drag);
        } else {
            HandleMouseScroll(inputEvent);
        }
    }

    private void HandleTouchEvent(InputEventScreenTouch touch) {
        if (touch.Pressed) {
            touchPositions[touch.Index] = touch.Position;
            wasDrag = false;
            // Start point for the 20-unit drag threshold in HandleDragEvent.
            cameraPosBeforeMove = Position;
        } else {
            touchPositions.Remove(touch.Index);
            // Clears the stored midpoint so the next pinch does not pan from a stale point.
            lastMidPoint.x = lastMidPoint.y = 0;
            // wasZoom is cleared only once all fingers are up, so lifting a pinch's fingers one at
            // a time never counts as a click.
            if (touchPositions.Count == 0 && !wasDrag && !wasZoom) {
                Vector2 clickPosition = GetCanvasTransform().AffineInverse() * touch.Position;
                EmitSignal ("ClickOnMapSignal", clickPosition);
            }

            if (touchPositions.Count == 0) {
                wasZoom = false;
            }
        }
    }

    public void SetCameraLimits(float left, float right, float top, float bottom) {
        leftLimit = left;
        rightLimit = right;
        topLimit = top; 
        bottomLimit = bottom;
    }

    public Vector2 ValidateCameraPosition(Vector2 newPosition) {
        // Half the visible size in world units. For example, zoom 1 on a 1280-wide screen with
        // left limit -1400 keeps x at least -760. When the view is wider than the limits, the Min
        // clamps run last and win.
        float halfWidth = Zoom.x * Utils.GetScreenWidth()/2;
        float halfHeight = Zoom.y * Utils.GetScreenHeight()/2;

        newPosition.x = Mathf.Max(newPosition.x, leftLimit + halfWidth);
        newPosition.x = Mathf.Min(newPosition.x, rightLimit - halfWidth);

        newPosition.y = Mathf.Max(newPosition.y, topLimit + halfHeight);
        newPosition.y = Mathf.Min(newPosition.y, bottomLimit - halfHeight);

        return newPosition;
    }

    public void SetPositionWithLimits(Vector2 newPosition) {
        Position = ValidateCameraPosition(newPosition);
    }

    private void HandleDragEvent(InputEventScreenDrag drag) {
        touchPositions[drag.Index] = drag.Position;

        if (touchPositions.Count == 1) {
            // Moves opposite to the finger, scaled by zoom so the map follows the finger at any
            // zoom, and sped up by dragCoefficient.
            SetPositionWithLimits(Position - drag.Relative * Zoom * dragCoefficient);
            if (!wasDrag) {
                // Once set, this stays true until the next press. Movement blocked by the limits
                // does not count.
                wasDrag = cameraPosBeforeMove.DistanceTo(Position) > 20;
            }
        } else if (touchPositions.Count >= 2) {
            Tuple<Vector2, Vector2> touches = GetTwoTouches();
            float dragDistance = touches.Item1.DistanceTo (touches.Item2);

            // The first two-finger event only records the distance, because there is no earlier
            // one to compare against.
            if (!wasZoom) {
                wasZoom = true;
            } else {
                // Ratio of old to new distance: spreading the fingers from 100 to 125 gives 0.8,
                // which zooms in. Each event's ratio is clamped to 0.7..1.3.
                float quotient = lastDragDistance/dragDistance;
                quotient = Mathf.Min (quotient, 1.3f);
                quotient = Mathf.Max (quotient, 0.7f);

                prevZoom = Zoom.x;
                Zoom = Zoom * quotient;
                ValidateZoomWithSignal ();
            }
            lastDragDistance = dragDistance;

            Vector2 midPoint = (touches.Item2 + touches.Item1)/2;
            // Zero marks that there is no earlier midpoint, so a midpoint exactly at the origin is
            // also skipped.
            if (lastMidPoint != Vector2.Zero) {
                Vector2 delta = midPoint - lastMidPoint;
                SetPositionWithLimits(Position - delta * Zoom * dragCoefficient);
            }

            lastMidPoint = midPoint;
        }
    }

    public Tuple<Vector2, Vector2> GetTwoTouches() {
        // Takes the first two entries in enumeration order, so a third finger is ignored. At least
        // two entries are required.
        IEnumerator<KeyValuePair<int, Vector2>> enumerator = touchPositions.GetEnumerator();

        enumerator.MoveNext();
        Vector2 first = enumerator.Current.Value;

        enumerator.MoveNext();
        Vector2 second = enumerator.Current.Value;

        return Tuple.Create(first, second);
    }

    public void ValidateZoom() {
        // Checks only x and resets both axes to the same bound.
        if (Zoom.x > maxZoom) {
            Zoom = Vector2.One * maxZoom;
        } else if (Zoom.x < minZoom) {
            Zoom = Vector2.One * minZoom;
        }
    }

    private void ValidateZoomWithSignal() {
        ValidateZoom();
        if (prevZoom != Zoom.x) {
            EmitSignal ("ZoomChangedSignal");
        }
    }

    private void HandleMouseScroll(InputEvent inputEvent) {
        if (inputEvent is InputEventMouseButton inputMouseButton) {
            prevZoom = Zoom.x;
            // Godot's wheel buttons: 4 shrinks Zoom by 5% and zooms in, and 5 grows it. Other
            // mouse buttons only re-clamp the position, which is needed because a wider view can
            // cross the limits.
            if (inputMouseButton.ButtonIndex == 4) {
                Zoom = Zoom * new Vector2(0.95f, 0.95f);
            } else if (inputMouseButton.ButtonIndex == 5) {
                Zoom = Zoom * new Vector2(1.05f, 1.05f);
            }
            ValidateZoomWithSignal();
            SetPositionWithLimits(Position);
        }
    }
}
