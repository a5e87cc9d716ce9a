// Stand-in for the Godot 3.5 engine: CanvasItem, the base of 2D nodes and controls. Nothing is drawn.
using System.Linq;

namespace Godot
{
    public partial class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;

        public Color Modulate { get; set; } = new Color(1, 1, 1, 1);

        public Color SelfModulate { get; set; } = new Color(1, 1, 1, 1);

        public int LightMask { get; set; } = 1;

        public virtual void _Draw() { }

        /// <summary>Godot redraws at the end of the frame; here the item draws (nothing) at once.</summary>
        public void Update()
        {
            if (IsInsideTree() && Visible)
            {
                _Draw();
            }
        }

        public void DrawLine(Vector2 from, Vector2 to, Color color, float width = 1f, bool antialiased = false) { }

        /// <summary>The item's transform in its parent's space.</summary>
        internal virtual Transform2D LocalTransform => Transform2D.Identity;

        /// <summary>As in Godot, the chain of transforms stops at a parent that is not a canvas item.</summary>
        internal Transform2D GlobalTransform => GetParent() is CanvasItem parent ? parent.GlobalTransform * LocalTransform : LocalTransform;

        /// <summary>
        /// From the canvas to the screen: a canvas layer's canvas is not moved, the viewport's canvas
        /// is moved by the (first) camera in it.
        /// </summary>
        public Transform2D GetCanvasTransform()
        {
            for (Node node = GetParent(); node != null; node = node.GetParent())
            {
                if (node is CanvasLayer)
                {
                    return Transform2D.Identity;
                }
                if (node is Viewport viewport)
                {
                    var camera = viewport.Subtree().OfType<Camera2D>().FirstOrDefault(c => c.NearestViewport() == viewport);
                    return camera == null ? Transform2D.Identity : camera.CameraTransform(viewport.Size);
                }
            }
            return Transform2D.Identity;
        }

        internal Viewport NearestViewport()
        {
            Node node = GetParent();
            while (node != null && !(node is Viewport))
            {
                node = node.GetParent();
            }
            return node as Viewport;
        }
    }
}
