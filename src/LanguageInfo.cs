/// <summary>
/// Immutable record of one language: a numeric id, a locale such as en_US that is passed to
/// translations, and a short code such as en that is used in sound paths.
/// </summary>
public class LanguageInfo
{
    private readonly int langId;
    private readonly string locale;
    private readonly string code;

    public LanguageInfo(int id, string languageLocale, string languageCode)
    {
        langId = id;
        locale = languageLocale;
        code = languageCode;
    }

    public int GetLangId()
    {
        return langId;
    }

    public string GetLocale()
    {
        return locale;
    }

    public string GetLanguageCode()
    {
        return code;
    }
}
