/*
 * Colorable, draggable part that hit-tests a point shifted into local coordinates against the
 * vertices of its child Polygon2D.
 */
using Godot;

public class ColorPolygon : ColoringPart, IGameItem {
    Polygon2D polygon;

    public override void _Ready(){
        polygon = GetNode<Polygon2D>("Polygon");
    }

    public bool IsPointInside(Vector2 point){
        return Utils.IsPointInPolygonCheck(polygon.Polygon, point - RectGlobalPosition, Vector2.One);
    }

    public bool CanBeDragged(){
        return true;
    }
}
