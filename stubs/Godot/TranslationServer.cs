// Stand-in for the Godot 3.5 engine: TranslationServer. No translation files ship, so a message is its
// own translation; the locale set is kept.
namespace Godot
{
    public static class TranslationServer
    {
        private static string locale = "en";

        public static string Translate(string message) => message;

        public static void SetLocale(string value)
        {
            locale = value;
        }

        public static string GetLocale() => locale;
    }
}
