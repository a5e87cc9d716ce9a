/*
 * Difference marker that hides by becoming fully transparent and hit-tests two circles: its own
 * and the child SecondMark's. Both circles take this button's size scaled by outerZoom, with the
 * radius set by the scaled width.
 */
using Godot;

public class DifferenceMark : TextureButton {
    [Export] public int PartId = 0;

    private TextureRect secondMark;

    public override void _Ready(){
        secondMark = GetNode<TextureRect>("SecondMark");
    }

    public bool IsHidden() {
        return Modulate == Colors.Transparent;
    }

    public void HideMark() {
        Modulate = Colors.Transparent;
    }

    public void ShowMark() {
        Modulate = Colors.White;
    }

    public bool IsPointInside(Vector2 point, Vector2 outerZoom) {
        Vector2 circleCenter = RectSize * 0.5f * outerZoom;
        // E.g. size 60x60 at zoom 2 gives a center offset of (60,60) and a radius of 60.
        if ((RectGlobalPosition + circleCenter).DistanceTo(point) <= circleCenter.x) {
            return true;
        }
        if ((secondMark.RectGlobalPosition + circleCenter).DistanceTo(point) <= circleCenter.x) {
            return true;
        }
        return false;
    }
}
