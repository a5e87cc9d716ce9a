// Stand-in for the Godot 3.5 engine: OS, the device: platform name, device id, window size, locale and links.
using System;
using System.Globalization;

namespace Godot
{
    public static class OS
    {
        /// <summary>What GetName answers; a test sets it to play another platform.</summary>
        public static string PlatformName { get; set; } = "Android";

        /// <summary>What GetUniqueId answers: the machine's name unless a test plays another device.</summary>
        public static string UniqueId { get; set; } = Environment.MachineName;

        public static Vector2 WindowSize { get; set; } = new Vector2(1280, 720);

        public static string GetName() => PlatformName;

        public static string GetUniqueId() => UniqueId;

        /// <summary>The language of the process's culture, "en" when it has none.</summary>
        public static string GetLocaleLanguage()
        {
            var culture = CultureInfo.CurrentUICulture;
            return culture.Equals(CultureInfo.InvariantCulture) ? "en" : culture.TwoLetterISOLanguageName;
        }

        public static Error ShellOpen(string uri)
        {
            Console.WriteLine("[shell] " + uri);
            return Error.Ok;
        }
    }
}
