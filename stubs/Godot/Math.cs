// Stand-in for the Godot 3.5 engine: the math types Vector2, Color, Colors, Rect2, Transform2D and Mathf.
using System;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Zero => new Vector2(0, 0);
        public static Vector2 One => new Vector2(1, 1);
        public static Vector2 Right => new Vector2(1, 0);
        public static Vector2 Down => new Vector2(0, 1);

        public float Length() => (float)Math.Sqrt(x * x + y * y);

        public float DistanceTo(Vector2 to) => (to - this).Length();

        public Vector2 Normalized()
        {
            float length = Length();
            return length == 0 ? Zero : this / length;
        }

        public float Aspect() => x / y;

        public Vector2 LinearInterpolate(Vector2 to, float weight) => this + (to - this) * weight;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 v) => new Vector2(-v.x, -v.y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator *(Vector2 v, float s) => new Vector2(v.x * s, v.y * s);
        public static Vector2 operator *(float s, Vector2 v) => new Vector2(v.x * s, v.y * s);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
        public static Vector2 operator /(Vector2 v, float s) => new Vector2(v.x / s, v.y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

        public bool Equals(Vector2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is Vector2 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => "(" + x + ", " + y + ")";
    }

    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(Color c, float a = 1f) : this(c.r, c.g, c.b, a) { }

        /// <summary>From a 32-bit RGBA value, as ToRgba32 gives.</summary>
        public Color(int rgba)
        {
            a = (rgba & 0xFF) / 255f;
            rgba >>= 8;
            b = (rgba & 0xFF) / 255f;
            rgba >>= 8;
            g = (rgba & 0xFF) / 255f;
            rgba >>= 8;
            r = (rgba & 0xFF) / 255f;
        }

        public int ToRgba32()
        {
            int c = (byte)Math.Round(r * 255);
            c = (c << 8) | (byte)Math.Round(g * 255);
            c = (c << 8) | (byte)Math.Round(b * 255);
            c = (c << 8) | (byte)Math.Round(a * 255);
            return c;
        }

        public Color LinearInterpolate(Color to, float weight)
        {
            return new Color(r + (to.r - r) * weight, g + (to.g - g) * weight, b + (to.b - b) * weight, a + (to.a - a) * weight);
        }

        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => "(" + r + ", " + g + ", " + b + ", " + a + ")";
    }

    public static class Colors
    {
        public static Color Black => new Color(0, 0, 0);
        public static Color Green => new Color(0, 1, 0);
        public static Color Red => new Color(1, 0, 0);
        public static Color SandyBrown => new Color(0.96f, 0.64f, 0.38f);
        public static Color Transparent => new Color(1, 1, 1, 0);
        public static Color White => new Color(1, 1, 1);
    }

    public struct Rect2
    {
        public Rect2(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }

        public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height)) { }

        public Vector2 Position { get; set; }

        public Vector2 Size { get; set; }

        public float Area => Size.x * Size.y;

        /// <summary>This rectangle grown to take in the point.</summary>
        public Rect2 Expand(Vector2 to)
        {
            var begin = new Vector2(Math.Min(Position.x, to.x), Math.Min(Position.y, to.y));
            var end = new Vector2(Math.Max(Position.x + Size.x, to.x), Math.Max(Position.y + Size.y, to.y));
            return new Rect2(begin, end - begin);
        }

        public bool HasPoint(Vector2 point)
        {
            return point.x >= Position.x && point.y >= Position.y && point.x < Position.x + Size.x && point.y < Position.y + Size.y;
        }

        public override string ToString() => Position + ", " + Size;
    }

    /// <summary>A 2D affine transform: the x and y axes (columns) and the origin.</summary>
    public struct Transform2D
    {
        public Vector2 x;
        public Vector2 y;
        public Vector2 origin;

        public Transform2D(Vector2 xAxis, Vector2 yAxis, Vector2 originPos)
        {
            x = xAxis;
            y = yAxis;
            origin = originPos;
        }

        public static Transform2D Identity => new Transform2D(new Vector2(1, 0), new Vector2(0, 1), Vector2.Zero);

        private Vector2 BasisXform(Vector2 v) => x * v.x + y * v.y;

        public Transform2D AffineInverse()
        {
            // A zero determinant (for example a zero scale) gives infinite or NaN components here,
            // while Godot's C# Transform2D throws InvalidOperationException.
            float idet = 1f / (x.x * y.y - x.y * y.x);
            var inverse = new Transform2D(new Vector2(y.y, -x.y) * idet, new Vector2(-y.x, x.x) * idet, Vector2.Zero);
            inverse.origin = inverse.BasisXform(-origin);
            return inverse;
        }

        public static Transform2D operator *(Transform2D left, Transform2D right)
        {
            return new Transform2D(left.BasisXform(right.x), left.BasisXform(right.y), left * right.origin);
        }

        public static Vector2 operator *(Transform2D transform, Vector2 v) => transform.BasisXform(v) + transform.origin;
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float s) => Math.Abs(s);
    }
}
