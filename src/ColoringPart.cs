/*
 * Base colorable panel whose color is its Modulate, stored and compared as a 32-bit RGBA int. A
 * CorrectColor of transparent white means any non-white color counts as correct.
 */
using Godot;

public class ColoringPart : Panel, IColoringPart {
    [Export] public Color CorrectColor = Colors.White;
    [Export] public int PartId = 0;

    private static readonly int anyColor = new Color(1, 1, 1, 0).ToRgba32();

    public int GetPartId() {
        return PartId;
    }
    
    public int GetColor() {
        return Modulate.ToRgba32();
    }
    
    public void SetColor(int color) {
        Modulate = new Color(color);
    }

    public bool IsColoredCorrectly() {
        int current_color = GetColor();
        int expected_color = CorrectColor.ToRgba32();
        if (expected_color == anyColor) {
            // White is the uncolored state, so only a white part fails an any-color check.
            return current_color != Colors.White.ToRgba32();
        }
        return current_color == expected_color;
    }
}
