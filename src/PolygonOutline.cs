/*
 * Draws a closed, 2-pixel, black, antialiased outline through the polygon's vertices, including
 * the edge from the last vertex back to the first.
 */
using Godot;

public class PolygonOutline : Polygon2D {
    public override void _Ready(){
    }

    public override void _Draw(){
        base._Draw();

        float width = 2;
        Color color = Colors.Black;
        for (int i = 1; i < Polygon.Length; i++) {
            DrawLine(Polygon[i - 1], Polygon[i], color, width, true);
        }
        DrawLine(Polygon[Polygon.Length - 1], Polygon[0], color, width, true);
    }
}
