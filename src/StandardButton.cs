/*
 * Exposes the text of a child Label. The accessors work only after _Ready has looked the label up.
 */
using Godot;
using System;

public class StandardButton : TextureButton
{
    private Label label;

    public override void _Ready()
    {
        label = GetNode<Label>("Label");
    }
    
    public String GetLabelText()
    {
        return label.Text;
    }

    public void SetLabelText(String text)
    {
        label.Text = text;
    }
}
