// Stand-in for the Godot 3.5 engine: ConfigFile, sections of keys (bools and ints, as the game stores)
// saved as text, plain or encrypted with AES-256 under the given 32-byte key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Godot
{
    public class ConfigFile : Reference
    {
        private const string EncryptedMagic = "GDEC";

        private readonly Dictionary<string, Dictionary<string, object>> values = new Dictionary<string, Dictionary<string, object>>();

        public void SetValue(string section, string key, object value)
        {
            if (!values.TryGetValue(section, out var keys))
            {
                values[section] = keys = new Dictionary<string, object>();
            }
            keys[key] = value;
        }

        public object GetValue(string section, string key, object @default = null)
        {
            return values.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : @default;
        }

        public void Clear()
        {
            values.Clear();
        }

        public Error Save(string path)
        {
            // Always reports Ok: a failed write throws from System.IO here, whereas Godot's
            // ConfigFile returns an error code.
            System.IO.File.WriteAllText(File.RealPath(path), ToText());
            return Error.Ok;
        }

        /// <summary>Adds the file's keys to the ones held, as Godot 3 does.</summary>
        public Error Load(string path)
        {
            string realPath = File.RealPath(path);
            if (!System.IO.File.Exists(realPath))
            {
                return Error.FileNotFound;
            }
            return Parse(System.IO.File.ReadAllText(realPath));
        }

        /// <summary>Writes "GDEC", the MD5 of the text, the IV, then the text encrypted with AES-256-CBC.</summary>
        public Error SaveEncrypted(string path, byte[] key)
        {
            if (key.Length != 32)
            {
                return Error.InvalidParameter;
            }
            var plain = Encoding.UTF8.GetBytes(ToText());
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                var output = new MemoryStream();
                output.Write(Encoding.ASCII.GetBytes(EncryptedMagic));
                output.Write(MD5.HashData(plain));
                output.Write(aes.IV);
                output.Write(aes.EncryptCbc(plain, aes.IV));
                System.IO.File.WriteAllBytes(File.RealPath(path), output.ToArray());
            }
            return Error.Ok;
        }

        /// <summary>A wrong key fails the decryption or the MD5 check, and nothing is loaded.</summary>
        public Error LoadEncrypted(string path, byte[] key)
        {
            string realPath = File.RealPath(path);
            if (key.Length != 32)
            {
                return Error.InvalidParameter;
            }
            if (!System.IO.File.Exists(realPath))
            {
                return Error.FileNotFound;
            }
            var bytes = System.IO.File.ReadAllBytes(realPath);
            int start = EncryptedMagic.Length + 16 + 16;
            if (bytes.Length < start || Encoding.ASCII.GetString(bytes, 0, EncryptedMagic.Length) != EncryptedMagic)
            {
                return Error.InvalidData;
            }
            var md5 = bytes.Skip(EncryptedMagic.Length).Take(16).ToArray();
            var iv = bytes.Skip(EncryptedMagic.Length + 16).Take(16).ToArray();
            byte[] plain;
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                try
                {
                    plain = aes.DecryptCbc(bytes.Skip(start).ToArray(), iv);
                }
                catch (CryptographicException)
                {
                    return Error.InvalidData;
                }
            }
            if (!MD5.HashData(plain).SequenceEqual(md5))
            {
                return Error.InvalidData;
            }
            return Parse(Encoding.UTF8.GetString(plain));
        }

        /// <summary>Keys of the "" section first, without a header, then "[section]" and key=value lines.</summary>
        private string ToText()
        {
            var text = new StringBuilder();
            foreach (var section in values.OrderBy(s => s.Key != ""))
            {
                if (section.Key != "")
                {
                    text.Append('[').Append(section.Key).Append("]\n");
                }
                foreach (var pair in section.Value)
                {
                    text.Append(pair.Key).Append('=').Append(Format(pair.Value)).Append('\n');
                }
                text.Append('\n');
            }
            return text.ToString();
        }

        private Error Parse(string text)
        {
            string section = "";
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals < 0)
                {
                    return Error.InvalidData;
                }
                SetValue(section, line.Substring(0, equals), ParseValue(line.Substring(equals + 1)));
            }
            return Error.Ok;
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case int i:
                    return i.ToString(CultureInfo.InvariantCulture);
                default:
                    // Only bools and ints can be stored; any other value throws on saving, while
                    // Godot's ConfigFile writes any Variant, such as strings and floats.
                    throw new NotSupportedException("ConfigFile stand-in can't store a " + value?.GetType().Name + ".");
            }
        }

        private static object ParseValue(string text)
        {
            if (text == "true" || text == "false")
            {
                return text == "true";
            }
            // Text that is neither true, false nor an int throws FormatException here, rather than
            // being read as another Variant as in Godot.
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
