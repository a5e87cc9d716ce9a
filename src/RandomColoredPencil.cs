using Godot;
using System;

public class RandomColoredPencil : ColoredPencil {
    private int lastRandomColor = -1;
    public override void _Ready(){
        base._Ready();
    }

    /// <summary>
    /// Left empty so the scene's SetColor loop does not give this pencil a fixed color.
    /// </summary>
    public override void SetColor(Color c) {
        // do nothing, this pencil should have random color
    }

    /// <summary>
    /// The color is picked on every stroke. A repeat of the last index moves on by one; with one
    /// color it still repeats, and an empty list throws.
    /// </summary>
    public override Color GetColor(ColoringPage currentColoringPage) {
        // generate not the same color as previous one if there are multiple colors available
        int colorIndex = (int)(GD.Randi() % currentColoringPage.AvailableColors.Count);
        if (colorIndex == lastRandomColor) {
            colorIndex = (colorIndex + 1) % currentColoringPage.AvailableColors.Count;
        }
        Color color = currentColoringPage.AvailableColors[colorIndex];
        lastRandomColor = colorIndex;
        return color;
    }
}
