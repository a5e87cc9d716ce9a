/*
 * A pencil button whose colour is the Modulate of its PaintTexture child. A press emits
 * ColoredPencilClickSignal with the pencil itself, so a listener can tell which pencil was picked.
 * SetSelection shows the Selection child and scales the button to 1.1 while it is selected.
 */
using Godot;

public class ColoredPencil : TextureButton
{
    [Signal]
    public delegate void ColoredPencilClickSignal(ColoredPencil button);

    private TextureRect paintTexture;
    private Control selection;

    public override void _Ready()
    {
        paintTexture = GetNode<TextureRect>("PaintTexture");
        selection = GetNode<Control>("Selection");
        Connect("pressed", this, nameof(OnButtonClick));
    }

    private void OnButtonClick()
    {
        EmitSignal(nameof(ColoredPencilClickSignal), this);
    }

    public virtual void SetColor(Color c)
    {
        paintTexture.Modulate = c;
    }

    /// <summary>
    /// The page argument is not used here; it lets subclasses work out a colour from the current
    /// page.
    /// </summary>
    public virtual Color GetColor(ColoringPage currentColoringPage)
    {
        return paintTexture.Modulate;
    }

    public void SetSelection(bool value, bool useDeley = false)
    {
        selection.Visible = value;
        if (useDeley)
        {
            // With the delay, MakeBiggerIfNeeded reads selection.Visible only when it fires 0.05 s
            // later, so the most recent SetSelection call decides the scale.
            CreateTween().TweenCallback(this, "MakeBiggerIfNeeded").SetDelay(0.05f);
        }
        else
        {
            MakeBiggerIfNeeded();
        }
    }

    private void MakeBiggerIfNeeded()
    {
        if (selection.Visible)
        {
            RectScale = Vector2.One * 1.1f;
        }
        else
        {
            RectScale = Vector2.One;
        }
    }
}
