/*
 * Checks the menu screens, each from a returning player, with the engine stepped so state changes
 * land. The info panel replaces the main menu and opens store links chosen by game index and by
 * platform. The header shows the money and a signed change text that fades in and out. The debug
 * menu toggles, and its level input persists across a restart. The FPS counter's label is also
 * checked.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    private const string Dummy = "DebugMenu/m_debugMenuDummy";

    [Fact]
    public void TheInfoScreenOpensOurGamesInTheStoreAndGoesBack()
    {
        StartReturningPlayer();
        Find<MainMenuPanel>().OnInfoButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.InfoScreen, State);
        Assert.True(Shown("UIManager/m_infoPanel"));
        Assert.False(Shown("UIManager/m_mainMenuPanel"));

        // Clicking index 1 and then index 0 records their links in click order. This shows that
        // each index maps to its own game, using the market scheme on the starting platform.
        Find<InfoPanel>().OnOurGameButtonClick(1);
        Find<InfoPanel>().OnOurGameButtonClick(0);
        Assert.Equal(new[] { "market://details?id=com.example.cow", "market://details?id=com.example.knights" }, Application.OpenedURLs);
        // The App Store link on iOS, the default link on another platform.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Find<InfoPanel>().OnOurGameButtonClick(1);
        Application.platform = RuntimePlatform.WindowsPlayer;
        Find<InfoPanel>().OnOurGameButtonClick(1);
        // GetRange(2, 2) skips the two earlier links and takes only the iPhone link and the
        // Windows fallback.
        Assert.Equal(new[] { "https://apps.example.com/cow", "https://example.com/cow" }, Application.OpenedURLs.GetRange(2, 2));

        Find<InfoPanel>().OnBackButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.MainMenu, State);
        Assert.True(Shown("UIManager/m_mainMenuPanel"));
        Assert.False(Shown("UIManager/m_infoPanel"));
    }

    [Fact]
    public void TheHeaderShowsTheMoneyAndItsSignedChangeFadesInAndOut()
    {
        // The money is seeded in saved data before start, so the header reads 5 from the load.
        PersistentDataManager.Instance.SetValue("CurrentMoney", 5);
        StartReturningPlayer();
        Assert.Equal("5", Text("HeaderPanel/m_moneyLabel"));
        Text change = Ui("HeaderPanel/m_moneyChangeText").GetComponent<Text>();
        Assert.Equal(0, change.color.a);

        // Setting CurrentMoney updates the label at once, and the change text shows the signed
        // difference: 8 - 5 gives "+3".
        Gameplay.CurrentMoney = 8;
        Assert.Equal("8", Text("HeaderPanel/m_moneyLabel"));
        Assert.Equal("+3", change.text);
        // The change text is fully opaque by 0.3 seconds and transparent again by 2.3 seconds.
        Engine.RunSeconds(0.3f);
        Assert.Equal(1, change.color.a);
        Engine.RunSeconds(2);
        Assert.Equal(0, change.color.a);
    }

    [Fact]
    public void TheDebugMenuOpensClosesAndSetsTheSavedEndlessLevel()
    {
        StartReturningPlayer();
        DebugMenu debugMenu = Find<DebugMenu>();
        Assert.False(Shown(Dummy));
        debugMenu.OnToggleDebugMenuButtonClick();
        Assert.True(Shown(Dummy));
        debugMenu.OnToggleDebugMenuButtonClick();
        Assert.False(Shown(Dummy));

        debugMenu.OnToggleDebugMenuButtonClick();
        Ui("DebugMenu/m_changeLevelInputField").GetComponent<InputField>().text = "7";
        // The entered 7 is applied, and the debug menu closes itself afterwards.
        debugMenu.OnChangeLevelButtonClick();
        Assert.Equal(7, Gameplay.EndlessModeLevel);
        Assert.False(Shown(Dummy));

        Restart();
        // The main menu shows level 7 after the restart, so the debug change was saved.
        Assert.Equal("Level 7", Text("UIManager/m_mainMenuPanel/m_endlessModeLevelLabel"));
    }

    [Fact]
    public void TheFpsCounterShowsTheFrameRateAndTheQualityLevel()
    {
        StartReturningPlayer();
        Engine.RunSeconds(1);
        string label = Text("FPSCounter/m_fpsLabel");
        // The engine steps at a steady rate that reads as 60, so both the current and the minimum
        // FPS show 60. The quality level comes last in the label.
        Assert.StartsWith("FPS: 60", label);
        Assert.Contains("min: 60", label);
        Assert.EndsWith("Quality level: 0", label);
    }
}
