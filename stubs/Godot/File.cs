// Stand-in for the Godot 3.5 engine: File, reading and writing real compressed files. user:// is the
// folder named by the GODOT_USER_DIR environment variable, by default "godot-user" in the temp folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Godot
{
    public class File : Reference
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

        public enum CompressionMode { Fastlz = 0, Deflate = 1, Zstd = 2, Gzip = 3 }

        private const string CompressedMagic = "GCPF";

        private MemoryStream data;
        private string writePath;

        /// <summary>The real path of a user:// path.</summary>
        internal static string RealPath(string path)
        {
            if (path.StartsWith("user://"))
            {
                string dir = Environment.GetEnvironmentVariable("GODOT_USER_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Path.GetTempPath(), "godot-user");
                }
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, path.Substring("user://".Length));
            }
            return path;
        }

        public bool FileExists(string path) => System.IO.File.Exists(RealPath(path));

        /// <summary>
        /// Reading unpacks the whole file into memory; writing gathers the data in memory and packs it
        /// into the file on Close. All modes pack with deflate.
        /// </summary>
        public Error OpenCompressed(string path, ModeFlags modeFlags, CompressionMode compressionMode = CompressionMode.Fastlz)
        {
            Close();
            string realPath = RealPath(path);
            if (modeFlags == ModeFlags.Write)
            {
                data = new MemoryStream();
                writePath = realPath;
                return Error.Ok;
            }
            if (modeFlags != ModeFlags.Read)
            {
                return Error.InvalidParameter;
            }
            if (!System.IO.File.Exists(realPath))
            {
                return Error.FileNotFound;
            }
            using (var file = System.IO.File.OpenRead(realPath))
            {
                var magic = new byte[CompressedMagic.Length];
                if (file.Read(magic, 0, magic.Length) != magic.Length || Encoding.ASCII.GetString(magic) != CompressedMagic)
                {
                    return Error.InvalidData;
                }
                data = new MemoryStream();
                try
                {
                    using (var unpack = new DeflateStream(file, System.IO.Compression.CompressionMode.Decompress))
                    {
                        unpack.CopyTo(data);
                    }
                }
                catch (InvalidDataException)
                {
                    data = null;
                    return Error.InvalidData;
                }
            }
            data.Position = 0;
            return Error.Ok;
        }

        public void Close()
        {
            if (data != null && writePath != null)
            {
                using (var file = System.IO.File.Create(writePath))
                {
                    // Only the magic goes in front of the deflate data here; Godot writes the
                    // compression mode, the block size, the total size and each block's size after
                    // the magic and compresses in blocks, so a file written by one cannot be read
                    // by the other.
                    file.Write(Encoding.ASCII.GetBytes(CompressedMagic));
                    using (var pack = new DeflateStream(file, CompressionLevel.Fastest))
                    {
                        data.WriteTo(pack);
                    }
                }
            }
            data = null;
            writePath = null;
        }

        /// <summary>
        /// With no file open, data is null and this throws, as GetPosition does; Godot prints an
        /// error and returns 0 instead.
        /// </summary>
        public ulong GetLen() => (ulong)data.Length;

        public ulong GetPosition() => (ulong)data.Position;

        /// <summary>Reads count bytes; past the end the missing bytes are zero, as in Godot.</summary>
        private byte[] Read(int count)
        {
            var bytes = new byte[count];
            data.Read(bytes, 0, count);
            return bytes;
        }

        public uint Get32() => BitConverter.ToUInt32(Read(4), 0);

        public ulong Get64() => BitConverter.ToUInt64(Read(8), 0);

        public string GetPascalString()
        {
            int length = (int)Get32();
            return Encoding.UTF8.GetString(Read(length));
        }

        public void Store32(uint value) => data.Write(BitConverter.GetBytes(value), 0, 4);

        public void Store64(ulong value) => data.Write(BitConverter.GetBytes(value), 0, 8);

        public void StorePascalString(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            Store32((uint)bytes.Length);
            data.Write(bytes, 0, bytes.Length);
        }
    }
}
