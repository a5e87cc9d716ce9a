/*
 * Shows a flag for one MapElement on a sprite that drifts toward a chosen point on the map. The
 * child DestinationLine stores the balloon's anchor at point 0 and the remaining offset to the
 * target at point 1. TravelToPosition sets that offset, and every _Process frame moves the sprite
 * along it while shrinking the offset by the same amount. When the offset drops below one unit,
 * BallonArrivedSignal is emitted once.
 */
using Godot;

public class Balloon : Sprite {
    [Signal] public delegate void BallonArrivedSignal(Balloon balloon);
    
    private Sprite highlight;
    private Line2D destinationLine;
    private bool wasMoving;
    private MapElement mapElement;
    /// <summary>
    /// Static, so it is shared by all balloons: each balloon takes the current bit for its Light2D
    /// and Flag, so its light only affects its own flag. The bit then doubles (2, 4, ..., 524288);
    /// after 524288 it wraps back to 2, giving 19 distinct masks before reuse.
    /// </summary>
    private static int lightCullMask = 2;

    public override void _Ready() {
        // SetLoops(0) repeats the tween without end, so the highlight turns 360 degrees every 10
        // seconds for the balloon's lifetime.
        SceneTreeTween tween = CreateTween().SetLoops(0);
        destinationLine = GetNode<Line2D>("DestinationLine");
        
        highlight = GetNode<Sprite>("Highlight");
        tween.TweenProperty(highlight, "rotation_degrees", 360f, 10f).From(0f);
    }

    public void SetupBallon(MapElement element, Vector2 position) {
        mapElement = element;
        string resourceName = "res://resources/flags/" + mapElement.GetNameAsFileName(".png");
        SetBalloonTexture(resourceName);
        Position = position;
        SetProperCullMask();
    }
    
    private void SetProperCullMask() {
        GetNode<Light2D>("Light2D").RangeItemCullMask = lightCullMask;
        GetNode<Sprite>("Flag").LightMask = lightCullMask;
        lightCullMask = lightCullMask * 2;
        if (lightCullMask > 524288) {
            lightCullMask = 2;
        }
    }
    
    public MapElement GetAssiciatedMapElement() {
        return mapElement;
    }
    
    private void SetBalloonTexture(string resourceName) {
        Texture texture = GD.Load<Texture>(resourceName);
        GetNode<Sprite>("Flag").Texture = texture;
    }

    public Vector2 GetBallonPosition() {
        // Point 0 is in unscaled local coordinates, so it is multiplied by Scale before being
        // added to the global position to give the anchor used for the arrival hit test.
        return GlobalPosition + destinationLine.Points[0] * Scale;
    }

    public override void _Process(float delta) {
        base._Process(delta);
        Vector2 dist = destinationLine.Points[1] - destinationLine.Points[0];
        if (dist.Length() < 1) {
            // wasMoving makes the signal fire only on the first idle frame after a trip, not on
            // every frame spent at rest.
            if (wasMoving) {
                EmitSignal(nameof(BallonArrivedSignal), this);
                wasMoving = false;
            }
            return;
        }
        // Speed is 50 local units per second; for example, with a delta of 0.02 the step is 1 unit
        // along the direction.
        Vector2 translate = dist.Normalized() * delta * 50;
        Position += translate * Scale;
        // The local target moves back by the same step the sprite moves forward, so the target
        // stays put in parent space and dist shrinks to zero.
        destinationLine.SetPointPosition(1, destinationLine.Points[1] - translate);
    }

    public bool IsPointInside(Vector2 position) {
        Polygon2D polygon = GetNode<Polygon2D>("Boundary");
        Vector2 point = position - Position;
        return Utils.IsPointInPolygonCheck(polygon.Polygon, point, Scale);
    }

    public void TravelToPosition(Vector2 position) {
        // The target is converted from global to local coordinates, making point 1 the offset
        // still to travel.
        destinationLine.SetPointPosition(1, ToLocal(position));
        wasMoving = true;
    }
    
    public void Select() {
        highlight.Visible = true;
    }

    public void Unselect() {
        highlight.Visible = false;
    }
}
