// Stand-in for the Godot 3.5 engine: resources: scenes, textures, images and audio streams. No scene
// file or art ships, so a scene makes the class named by its file, and art loads as blank placeholders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Reference : Object
    {
    }

    public class Resource : Reference
    {
        public string ResourceName { get; set; } = "";

        public string ResourcePath { get; set; } = "";
    }

    public class PackedScene : Resource
    {
        private static readonly Dictionary<string, Func<Node>> factories = new Dictionary<string, Func<Node>>();

        /// <summary>Makes the root of the scene at path, for a scene whose root class is not named by its file.</summary>
        public static void Register(string path, Func<Node> factory)
        {
            factories[path] = factory;
        }

        /// <summary>
        /// Makes the registered root, else the Node class named by the file's base name, looked up in the
        /// loaded assemblies that use the engine.
        /// </summary>
        public Node Instance()
        {
            Node node;
            if (factories.TryGetValue(ResourcePath, out var factory))
            {
                node = factory();
            }
            else
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(ResourcePath);
                var stubs = typeof(Node).Assembly;
                var type = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a == stubs || a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name))
                    .SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => t.Name == name && typeof(Node).IsAssignableFrom(t) && !t.IsAbstract);
                if (type == null)
                {
                    throw new InvalidOperationException("No class " + name + " for scene " + ResourcePath + "; register a factory with PackedScene.Register.");
                }
                node = (Node)Activator.CreateInstance(type);
            }
            node.Filename = ResourcePath;
            Console.WriteLine("[instance] " + ResourcePath);
            return node;
        }
    }

    public class Image : Resource
    {
        private readonly int width;
        private readonly int height;

        internal Image(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int GetWidth() => width;

        public int GetHeight() => height;

        public Vector2 GetSize() => new Vector2(width, height);

        public Image GetRect(Rect2 rect) => new Image((int)rect.Size.x, (int)rect.Size.y);
    }

    public abstract class Texture : Resource
    {
        [Flags]
        public enum FlagsEnum { Mipmaps = 1, Repeat = 2, Filter = 4, VideoSurface = 8, Default = 7, AnisotropicFilter = 16, ConvertToLinear = 32, MirroredRepeat = 64 }

        public uint Flags { get; set; } = (uint)FlagsEnum.Default;

        public abstract int GetWidth();

        public abstract int GetHeight();

        public Vector2 GetSize() => new Vector2(GetWidth(), GetHeight());

        public virtual Image GetData() => new Image(GetWidth(), GetHeight());
    }

    /// <summary>A texture loaded from a file: a blank placeholder of a fixed size.</summary>
    public class StreamTexture : Texture
    {
        public const int PlaceholderSize = 64;

        public override int GetWidth() => PlaceholderSize;

        public override int GetHeight() => PlaceholderSize;
    }

    public class ImageTexture : Texture
    {
        private Image image = new Image(0, 0);

        public void CreateFromImage(Image image, uint flags = (uint)FlagsEnum.Default)
        {
            this.image = image;
            Flags = flags;
        }

        public override int GetWidth() => image.GetWidth();

        public override int GetHeight() => image.GetHeight();

        public override Image GetData() => image;
    }

    /// <summary>What a viewport draws, as big as the viewport.</summary>
    public class ViewportTexture : Texture
    {
        private readonly Viewport viewport;

        internal ViewportTexture(Viewport viewport)
        {
            this.viewport = viewport;
        }

        public override int GetWidth() => (int)viewport.Size.x;

        public override int GetHeight() => (int)viewport.Size.y;
    }

    /// <summary>A sound loaded from a file: a blank placeholder of a fixed length.</summary>
    public class AudioStream : Resource
    {
        public const float PlaceholderLength = 1f;

        public virtual float GetLength() => PlaceholderLength;
    }
}
