// Stand-in for the Godot 3.5 engine: input events and the Input singleton. There is no keyboard or
// screen: events are made and handed to SceneTree.Input by a test or the example.

namespace Godot
{
    public class InputEvent : Resource
    {
    }

    public class InputEventScreenTouch : InputEvent
    {
        public int Index { get; set; }

        public Vector2 Position { get; set; }

        public bool Pressed { get; set; }
    }

    public class InputEventScreenDrag : InputEvent
    {
        public int Index { get; set; }

        public Vector2 Position { get; set; }

        public Vector2 Relative { get; set; }
    }

    public class InputEventMouseButton : InputEvent
    {
        public int ButtonIndex { get; set; }
    }

    public enum ButtonList { WheelUp = 4, WheelDown = 5 }

    /// <summary>No keyboard or gamepad here, so no action is ever pressed; back comes as the go-back notification.</summary>
    public static class Input
    {
        public static bool IsActionJustPressed(string action) => false;
    }
}
