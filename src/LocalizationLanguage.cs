/*
 * Pairs a language's internal name, which is matched against names and used to build file paths,
 * with its display name. The copy constructor duplicates both strings from another instance.
 */
using System.Xml.XPath;

public class LocalizationLanguage
{
    public string LanguageName { get; private set; }
    public string LocalizedLanguageName { get; private set; }

    public LocalizationLanguage(string languageName, string localizedLanguageName)
    {
        LanguageName = languageName;
        LocalizedLanguageName = localizedLanguageName;
    }

    public LocalizationLanguage(LocalizationLanguage localizationLanguage)
    {
        LanguageName = localizationLanguage.LanguageName;
        LocalizedLanguageName = localizationLanguage.LocalizedLanguageName;
    }
}
