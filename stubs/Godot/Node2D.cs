// Stand-in for the Godot 3.5 engine: Node2D and the 2D nodes, canvas layers and viewports. Nothing is drawn.
using System;

namespace Godot
{
    public partial class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }

        public Vector2 Scale { get; set; } = new Vector2(1, 1);

        public float RotationDegrees { get; set; }

        public int ZIndex { get; set; }

        internal override Transform2D LocalTransform
        {
            get
            {
                float angle = RotationDegrees * MathF.PI / 180f;
                var x = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * Scale.x;
                var y = new Vector2(-MathF.Sin(angle), MathF.Cos(angle)) * Scale.y;
                return new Transform2D(x, y, Position);
            }
        }

        public Vector2 GlobalPosition
        {
            get => GlobalTransform.origin;
            set => Position = GetParent() is CanvasItem parent ? parent.GlobalTransform.AffineInverse() * value : value;
        }

        public Vector2 ToLocal(Vector2 globalPoint) => GlobalTransform.AffineInverse() * globalPoint;
    }

    public partial class Sprite : Node2D
    {
        public Texture Texture { get; set; }

        /// <summary>The texture's rectangle, centered on the sprite (Godot's default).</summary>
        public Rect2 GetRect()
        {
            Vector2 size = Texture?.GetSize() ?? Vector2.Zero;
            return new Rect2(size / -2, size);
        }
    }

    /// <summary>
    /// No sprite frames here: every animation lasts AnimationLength seconds and loops, as looped
    /// animations do in Godot, emitting "animation_finished" at the end of each round.
    /// </summary>
    public partial class AnimatedSprite : Node2D
    {
        internal const float AnimationLength = 1f;

        private string animation = "default";
        private int frame;
        private float elapsed;
        private bool playing;

        public string Animation
        {
            get => animation;
            set
            {
                if (animation != value)
                {
                    animation = value;
                    Frame = 0;
                }
            }
        }

        public int Frame
        {
            get => frame;
            set
            {
                frame = value;
                elapsed = 0;
            }
        }

        public void Play(string anim = "", bool backwards = false)
        {
            if (anim != "")
            {
                Animation = anim;
            }
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        internal override void Advance(float delta)
        {
            if (!playing)
            {
                return;
            }
            elapsed += delta;
            if (elapsed >= AnimationLength)
            {
                elapsed -= AnimationLength;
                EmitSignal("animation_finished");
            }
        }
    }

    public partial class Polygon2D : Node2D
    {
        public Vector2[] Polygon { get; set; } = new Vector2[0];
    }

    public partial class Line2D : Node2D
    {
        public Vector2[] Points { get; set; } = new Vector2[0];

        public void SetPointPosition(int i, Vector2 position)
        {
            Points[i] = position;
        }
    }

    /// <summary>The first camera in a viewport moves that viewport's canvas (see CanvasItem.GetCanvasTransform).</summary>
    public partial class Camera2D : Node2D
    {
        public Vector2 Zoom { get; set; } = new Vector2(1, 1);

        /// <summary>Godot's camera transform with the screen's centre on the camera (its default anchor).</summary>
        internal Transform2D CameraTransform(Vector2 screenSize)
        {
            Vector2 topLeft = GlobalPosition - screenSize * 0.5f * Zoom;
            return new Transform2D(new Vector2(Zoom.x, 0), new Vector2(0, Zoom.y), topLeft).AffineInverse();
        }
    }

    public partial class Light2D : Node2D
    {
        public int RangeItemCullMask { get; set; } = 1;
    }

    public partial class CPUParticles2D : Node2D
    {
        /// <summary>Particles are not drawn here, so restarting them changes nothing.</summary>
        public void Restart() { }
    }

    public partial class CanvasLayer : Node
    {
    }

    public partial class Viewport : Node
    {
        public enum UsageEnum { Usage2d, Usage2dNoSampling, Usage3d, Usage3dNoEffects }

        /// <summary>The window's size, as the root viewport has; a scene file would give another viewport its own.</summary>
        public Vector2 Size { get; set; } = OS.WindowSize;

        public bool Hdr { get; set; } = true;

        public bool TransparentBg { get; set; }

        public UsageEnum Usage { get; set; } = UsageEnum.Usage3d;

        public ViewportTexture GetTexture() => new ViewportTexture(this);
    }
}
