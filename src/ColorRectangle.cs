/*
 * Colorable, draggable part whose hit test is simply its own global rectangle.
 */
using Godot;

public class ColorRectangle : ColoringPart, IGameItem {
    
    public override void _Ready(){

    }

    public bool IsPointInside(Vector2 point){
        return GetGlobalRect().HasPoint(point);
    }

    public bool CanBeDragged(){
        return true;
    }
}
