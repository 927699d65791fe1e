/*
 * Loads the available-language list and one language's key-to-text table from XML under
 * StreamingAssets/Localizations, and answers lookups from that table. Init uses the saved
 * language, or the system language if none is saved, falls back to english when the name is not
 * listed, and saves the result. ChangeLanguage swaps the table, saves the choice and raises
 * EventLanguageChanged so listeners can redraw.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class LocalizationManager : SingletonGameObject<LocalizationManager>, ILocalizationManager
{
    /// <summary>
    /// GetLocalizedText returns this for a missing key, and callers compare results against it to
    /// detect failures.
    /// </summary>
    public const string LocalizationErrorText = "LOCALIZATION KEY HAS NOT BEEN FOUND";
    private const string m_defaultLanguageName = "english";
    private const string m_localizationsPath = "Localizations";
    private const string m_localizationFileExtention = ".xml";
    private const string m_localizationLanguagesFileName = "languages.xml";

    private Dictionary<string, string> m_localizedTextDictionary;

    public Action EventLanguageChanged { get; set; }
    public string CurrentLanguageName { get; private set; }
    public List<LocalizationLanguage> LocalizationLanguagesList { get; private set; }

    protected override void Init()
    {
        base.Init();
        string currentLanguageName;
        if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localization_selectedLanguage", out currentLanguageName))
        {
            // The system language's enum name, such as English, is lowercased below to english.
            currentLanguageName = Application.systemLanguage.ToString();
        }
        string languageCode = currentLanguageName.ToLower();
        // The language list must be loaded before IsLanguageAvailable, which searches it.
        LoadAvailableLanguages();
        if (!IsLanguageAvailable(languageCode))
        {
            Debug.LogError("LocalizationManager: language " + languageCode + " not found among available languages. LocalizationManager: switched to default language: " + m_defaultLanguageName.ToLower());
            languageCode = m_defaultLanguageName.ToLower();
        }
        LoadLocalizedDictionary(languageCode);
        CurrentLanguageName = languageCode;
        // The resolved name is saved even when it came from the system language or the fallback,
        // so the next run reads it directly.
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("localization_selectedLanguage", CurrentLanguageName);
    }

    private void LoadAvailableLanguages()
    {
        String path = Application.streamingAssetsPath + "/" + m_localizationsPath + "/" + m_localizationLanguagesFileName;
        LocalizationLanguagesList = LocalizationXMLReader.ReadLanguagesFromXML(path);
    }

    /// <summary>
    /// Throws for unknown languages instead of falling back; the choice is saved, so Init reads it
    /// on the next run.
    /// </summary>
    public void ChangeLanguage(string languageName)
    {
        string newLanguage = languageName.ToLower();
        if (!IsLanguageAvailable(newLanguage))
        {
            throw new ArgumentException("Localization file " + newLanguage + " not found");
        }
        LoadLocalizedDictionary(newLanguage);
        CurrentLanguageName = newLanguage;
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("localization_selectedLanguage", CurrentLanguageName);
        EventLanguageChanged.SafeInvoke();
    }

    /// <summary>
    /// Runs synchronously. Only an unknown language leads to onFailed; other exceptions, such as
    /// one from reading the file, propagate to the caller.
    /// </summary>
    public void ChangeLanguageAsync(string languageName, Action onSuccess, Action onFailed)
    {
        try
        {
            ChangeLanguage(languageName);
        }
        catch (ArgumentException)
        {
            onFailed.SafeInvoke();
            return;
        }
        onSuccess.SafeInvoke();
    }

    public string GetLocalizedText(string textCode)
    {
        string result;
        // Keys are trimmed before lookup, matching the trimmed keys that
        // LocalizationXMLReader.Read stores. A null key throws.
        if (m_localizedTextDictionary.TryGetValue(textCode.Trim(), out result))
        {
            return result;
        }
        else
        {
            Debug.LogError("Localization is missing for key '" + textCode.Trim() + "'");
            return LocalizationErrorText;
        }
    }

    private void LoadLocalizedDictionary(string languageName)
    {
        // For example, french resolves to streamingAssetsPath/Localizations/french.xml.
        string path = Application.streamingAssetsPath + "/" + m_localizationsPath + "/" + languageName + m_localizationFileExtention;
        m_localizedTextDictionary = LocalizationXMLReader.Read(path);
    }

    private bool IsLanguageAvailable(string languageName)
    {
        // This is an exact, case-sensitive match, and callers pass lowercased names, so list
        // entries must be lowercase to be found.
        return LocalizationLanguagesList.Exists(x => x.LanguageName.Equals(languageName));
    }
}
