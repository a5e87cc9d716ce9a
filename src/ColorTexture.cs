/*
 * Colorable, draggable part that hit-tests a point shifted into local coordinates against the
 * vertices of its child Boundary polygon.
 */
using Godot;

public class ColorTexture : ColoringPart, IGameItem {
    Polygon2D boundary;

    public override void _Ready(){
        boundary = GetNode<Polygon2D>("Boundary");
    }

    public bool IsPointInside(Vector2 point){
        return Utils.IsPointInPolygonCheck(boundary.Polygon, point - RectGlobalPosition, Vector2.One);
    }

    public bool CanBeDragged(){
        return true;
    }
}
