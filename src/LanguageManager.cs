/*
 * Keeps the current language as a static id over a fixed table of three languages and applies that
 * language's locale to the TranslationServer. A negative id selects the language whose code
 * matches the OS locale, and falls back to id 0 if none matches.
 */
using Godot;

public class LanguageManager 
{
    private static readonly LanguageInfo[] availableLanguages = new LanguageInfo[]
    {
        new LanguageInfo(0, "en_US", "en"),
        new LanguageInfo(1, "pl_PL", "pl"),
        new LanguageInfo(2, "es_ES", "es")
    };
    private static int currentLanguageId = -1;

    public static void ChangeLanguage(int langId)
    {
        if (langId < 0)
        {
            langId = GetLanguageIdFromOS();
        }
        currentLanguageId = langId;
        // The locale comes from the resolved entry, so an id missing from the table applies the
        // first entry's locale.
        TranslationServer.SetLocale(GetCurrentLanguage().GetLocale());
    }

    public static int GetCurrentLanguageId()
    {
        return currentLanguageId;
    }

    public static LanguageInfo GetCurrentLanguage()
    {
        foreach(LanguageInfo language in availableLanguages)
        {
            if (language.GetLangId() == currentLanguageId)
            {
                return language;
            }
        }
        // Any id not in the table, including the initial -1 before ChangeLanguage runs, resolves
        // to the first entry, en_US.
        return availableLanguages[0];
    }

    private static int GetLanguageIdFromOS()
    {
        string languageCode = OS.GetLocaleLanguage();
        foreach (LanguageInfo language in availableLanguages)
        {
            if (language.GetLanguageCode() == languageCode)
            {
                return language.GetLangId();
            }
        }
        return 0;
    }
}
