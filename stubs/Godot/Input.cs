// Stand-in for the Godot 3.5 engine: input events and the Input singleton. There is no keyboard or
// screen: events are made and handed to SceneTree.Input by a test or the example, and actions are
// pressed with Input.ActionPress.
using System.Collections.Generic;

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

    /// <summary>An action pressed counts as just pressed until the end of the frame (the tree's frame_post_draw).</summary>
    public static class Input
    {
        private class FrameEnd : Object
        {
            private void OnFramePostDraw() => justPressed.Clear();
        }

        private static readonly HashSet<string> pressed = new HashSet<string>();
        private static readonly HashSet<string> justPressed = new HashSet<string>();
        private static readonly FrameEnd frameEnd = new FrameEnd();

        static Input()
        {
            VisualServer.Singleton.Connect("frame_post_draw", frameEnd, "OnFramePostDraw");
        }

        public static void ActionPress(string action, float strength = 1f)
        {
            if (pressed.Add(action))
            {
                justPressed.Add(action);
            }
        }

        public static void ActionRelease(string action)
        {
            pressed.Remove(action);
            justPressed.Remove(action);
        }

        public static bool IsActionJustPressed(string action) => justPressed.Contains(action);
    }
}
