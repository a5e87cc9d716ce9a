// Stand-in for the Godot 3.5 engine: Control and the controls, buttons and containers. Nothing is drawn
// and containers do not arrange their children; buttons emit "pressed" and the rest when a test emits them.
using System.Collections.Generic;

namespace Godot
{
    public partial class Control : CanvasItem
    {
        public enum LayoutPreset { Center = 8 }

        public enum LayoutPresetMode { KeepSize = 3 }

        public Vector2 RectPosition { get; set; }

        public Vector2 RectSize { get; set; }

        public Vector2 RectScale { get; set; } = new Vector2(1, 1);

        public Vector2 RectPivotOffset { get; set; }

        public Vector2 RectMinSize { get; set; }

        /// <summary>Godot's control transform: scaled around the pivot, then moved to the position.</summary>
        internal override Transform2D LocalTransform =>
            new Transform2D(new Vector2(RectScale.x, 0), new Vector2(0, RectScale.y), RectPosition + RectPivotOffset - RectPivotOffset * RectScale);

        public Vector2 RectGlobalPosition
        {
            get => GlobalTransform.origin;
            set => RectPosition = GetParent() is CanvasItem parent ? parent.GlobalTransform.AffineInverse() * value : value;
        }

        public Rect2 GetRect() => new Rect2(RectPosition, RectSize);

        public Rect2 GetGlobalRect() => new Rect2(RectGlobalPosition, RectSize);

        /// <summary>The centre preset keeping the size: the control is centred in its parent control, or else in the viewport.</summary>
        public void SetAnchorsAndMarginsPreset(LayoutPreset preset, LayoutPresetMode resizeMode, int margin = 0)
        {
            Vector2 parentSize = GetParent() is Control parent ? parent.RectSize : NearestViewport()?.Size ?? Vector2.Zero;
            RectPosition = (parentSize - RectSize) / 2;
        }
    }

    public partial class BaseButton : Control
    {
        public bool Disabled { get; set; }

        public bool Pressed { get; set; }

        public void SetPressedNoSignal(bool pressed)
        {
            Pressed = pressed;
        }
    }

    public partial class Button : BaseButton
    {
    }

    public partial class TextureButton : BaseButton
    {
        public Texture TextureNormal { get; set; }
    }

    /// <summary>The items come from the scene file in Godot; here a test adds them with AddItem.</summary>
    public partial class OptionButton : Button
    {
        private readonly List<(string Label, int Id)> items = new List<(string, int)>();

        public int Selected { get; set; } = -1;

        public void AddItem(string label, int id = -1)
        {
            items.Add((label, id == -1 ? items.Count : id));
            if (items.Count == 1)
            {
                Selected = 0;
            }
        }

        public int GetItemCount() => items.Count;

        public int GetItemId(int idx) => items[idx].Id;
    }

    public partial class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class Panel : Control
    {
    }

    public partial class TextureRect : Control
    {
        public Texture Texture { get; set; }
    }

    public partial class Container : Control
    {
    }

    public partial class ScrollContainer : Container
    {
        public int ScrollHorizontal { get; set; }
    }

    public partial class GridContainer : Container
    {
        public int Columns { get; set; } = 1;
    }

    public partial class CenterContainer : Container
    {
    }

    public partial class HBoxContainer : Container
    {
    }

    public partial class VBoxContainer : Container
    {
    }
}
