// Stand-in for the Godot 3.5 engine: GD, with resource loading, printing and a seedable random generator;
// the string method SHA256Buffer.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Godot
{
    public static class GD
    {
        private static readonly Dictionary<string, Resource> cache = new Dictionary<string, Resource>();
        private static Random random = new Random();

        /// <summary>Loads a resource once per path; see ResourceLoader for what each path gives.</summary>
        public static Resource Load(string path)
        {
            if (!cache.TryGetValue(path, out var resource))
            {
                cache[path] = resource = ResourceLoader.Make(path);
            }
            return resource;
        }

        public static T Load<T>(string path) where T : class => Load(path) as T;

        public static void Print(params object[] what)
        {
            Console.WriteLine(string.Concat(what));
        }

        /// <summary>Seeds the generator, so Randi and RandRange repeat their numbers.</summary>
        public static void Seed(ulong seed)
        {
            random = new Random((int)(seed ^ (seed >> 32)));
        }

        public static void Randomize()
        {
            random = new Random();
        }

        public static uint Randi() => (uint)random.NextInt64(0, 1L << 32);

        public static double RandRange(double from, double to) => from + random.NextDouble() * (to - from);
    }

    /// <summary>The Godot string methods the game calls.</summary>
    public static class StringExtensions
    {
        public static byte[] SHA256Buffer(this string instance) => SHA256.HashData(Encoding.UTF8.GetBytes(instance));
    }

    internal static class ResourceLoader
    {
        /// <summary>
        /// A scene path gives a PackedScene; any other path a blank placeholder: a sound file an audio
        /// stream of a fixed length, anything else a texture of a fixed size.
        /// </summary>
        internal static Resource Make(string path)
        {
            string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
            Resource resource;
            if (extension == ".tscn" || extension == ".scn")
            {
                resource = new PackedScene();
            }
            else if (extension == ".mp3" || extension == ".ogg" || extension == ".wav")
            {
                resource = new AudioStream();
            }
            else
            {
                resource = new StreamTexture();
            }
            resource.ResourcePath = path;
            return resource;
        }
    }
}
