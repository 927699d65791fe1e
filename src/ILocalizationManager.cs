/*
 * Exposes the current language, the available languages, text lookup by code and sync or async
 * language switching, plus a change event.
 */
using System.Collections.Generic;
using System;

public interface ILocalizationManager
{
    Action EventLanguageChanged { get; set; }

    string CurrentLanguageName { get; }
    List<LocalizationLanguage> LocalizationLanguagesList { get; }

    void ChangeLanguage(string language);
    void ChangeLanguageAsync(string language, Action onSuccess, Action onFailed);
    string GetLocalizedText(string textCode);
}
