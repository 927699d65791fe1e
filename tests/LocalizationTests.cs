/*
 * Checks language handling. Switching to Russian updates texts that are already live as well as
 * texts built later, and the choice survives a restart. On startup the saved language wins, then
 * the system language, then English, with an error logged when the system language has no table.
 * An unknown language name throws and leaves the current language in place, and an unknown key
 * returns the shared error text and logs the key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests : GameTest
{
    private const string Level = "UIManager/m_mainMenuPanel/m_endlessModeLevelLabel";

    [Fact]
    public void RussianRelocalizesTheTextsAndSurvivesARestart()
    {
        StartReturningPlayer();
        // The TextLocalizer writes the raw template with its placeholder, not a formatted value.
        Text label = Localized("Label_Level");
        Assert.Equal("Level {0}", label.text);

        // The label is checked straight after the call, with no frame run, so live localizers are
        // updated in place.
        LocalizationManager.Instance.ChangeLanguage("russian");
        Assert.Equal("Уровень {0}", label.text);
        // Going to the shop and back rebuilds the main menu, whose level label then shows the
        // filled-in Russian template.
        Find<MainMenuPanel>().OnShopButtonClick();
        Engine.RunFrame();
        Find<ShopPanel>().OnBackButtonClick();
        Engine.RunFrame();
        Assert.Equal("Уровень 1", Text(Level));

        Restart();
        Assert.Equal("russian", LocalizationManager.Instance.CurrentLanguageName);
        // The restarted menu renders the returning player's saved best of 2 in Russian.
        Assert.Equal("Рекорд: 2", Text("UIManager/m_mainMenuPanel/m_endlessModeHighScoreLabel"));
    }

    [Fact]
    public void TheSavedLanguageComesFirstThenTheSystemOneThenEnglish()
    {
        Application.systemLanguage = SystemLanguage.Russian;
        StartReturningPlayer();
        Assert.Equal("Уровень 1", Text(Level));

        // The restart runs under a French system language but still shows Russian, which proves
        // the saved choice is read before the system one.
        Application.systemLanguage = SystemLanguage.French;
        Restart();
        Assert.Equal("Уровень 1", Text(Level));

        // Clearing saved values removes the stored language, so startup falls back to French.
        // French has no table, so the game ends in English and logs the error.
        PersistentDataManager.Instance.ClearAllValues();
        Restart();
        Assert.Equal("Level 1", Text(Level));
        Assert.Contains(Debug.Errors, e => e.Contains("language french not found"));
    }

    [Fact]
    public void AnUnknownLanguageIsRefusedAndAnUnknownKeyFlagged()
    {
        StartReturningPlayer();
        LocalizationManager localization = LocalizationManager.Instance;
        Assert.Throws<ArgumentException>(() => localization.ChangeLanguage("klingon"));
        // The failed change leaves English as the current language.
        Assert.Equal("english", localization.CurrentLanguageName);

        Assert.Equal(LocalizationManager.LocalizationErrorText, "Label_Missing".Localize());
        Assert.Contains(Debug.Errors, e => e.Contains("Label_Missing"));
    }

    /// <summary> A text with the game's own TextLocalizer for the key. </summary>
    private static Text Localized(string code)
    {
        // The object is kept inactive while components are added, so whatever TextLocalizer does
        // on enable runs only after FromJsonOverwrite has written its private m_code key. The Text
        // component is added first so that it already exists at that point.
        var go = new GameObject("Localized");
        go.SetActive(false);
        Text text = go.AddComponent<Text>();
        JsonUtility.FromJsonOverwrite("{\"m_code\":\"" + code + "\"}", go.AddComponent<TextLocalizer>());
        go.SetActive(true);
        return text;
    }
}
