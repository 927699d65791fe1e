/*
 * Plays hard mode end to end for a returning player who has already lost one endless game. The
 * hard game starts with the chosen skin, its ring falls at the hard speed, and one arranged match
 * scores a point. Rings then pile up until the stack overflows and the results screen opens. The
 * loss is then checked to touch only hard-mode records: the hard high score and the hard
 * leaderboard get 1, while the endless high score, the endless board, the analytics count and the
 * endless continue offer stay as the setup left them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HardModeTests : GameTest
{
    [Fact]
    public void HardModeStartsWithItsSettingsAndTheSelectedSkinAndAnOverflowLossReportsTheHardHighScoreOnly()
    {
        // The setup plays and loses one endless game, which reports 0 to the endless board.
        // Leaving the results screen leads back into play, which is why a pause and a pause-panel
        // exit follow to reach the main menu.
        StartReturningPlayer();
        StartEndless();
        LoseEndless();
        Find<ResultsPanel>().OnExitButtonClick();
        Pause();
        Find<PausePanel>().OnExitButtonClick();
        Engine.RunFrame();
        // The analytics count is taken after the endless games, so the final comparison sees only
        // events raised by the hard game.
        int analyticsEvents = GameAnalyticsSDK.GameAnalytics.ProgressionEvents.Count;

        // The skin id is set directly before the hard-mode button is clicked, so the column built
        // on start must use skin 2.
        Gameplay.CurrentSkinId = 2;
        Find<MainMenuPanel>().OnHardModeButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.HardGameplay, State);
        Assert.True(Shown("UIManager/m_gameplayPanel"));
        List<Entity> skin = SettingsManager.Instance.SkinSettingsList.Find(s => s.Id == 2).Entities;
        Assert.All(Gameplay.Column.GetComponentsInChildren<ColumnSegment>(), s => Assert.Contains(s.Entity, skin));

        // The hard curve starts at 2.5 units a second where endless level 1 falls at 2.
        Engine.RunSeconds(2.5f);
        float top = Gameplay.CurrentRing.transform.position.y;
        // Sampling starts 2.5 seconds in and spans one second, so a drop near 2.5 units tells the
        // hard rate apart from endless's 2. The 2.45 to 2.65 range allows for frame stepping.
        Engine.RunSeconds(1);
        Assert.InRange(top - Gameplay.CurrentRing.transform.position.y, 2.45f, 2.65f);

        // The test waits for a fresh ring high above the column, so the arrangement below is in
        // place before the ring reaches it.
        RunUntil(() => Gameplay.CurrentRing != null && Gameplay.CurrentRing.transform.position.y > 10);
        Arrange(0, 1, 2, 3, 1, 2, 3, 1, 0);
        TapWhen(AllMatch);
        Assert.Equal(1, Gameplay.CurrentScore);

        // Every later ring falls past the limit plane onto the stack until it overflows.
        RunUntil(() => State == GameState.ResultScreen, 90);
        Assert.True(Shown("UIManager/m_resultsPanel"));
        // An endless high score of 2 and a single 0 on the endless board show that the hard loss
        // wrote nothing to endless records.
        Assert.Equal(1, Gameplay.HardModeHighScore);
        Assert.Equal(2, Gameplay.EndlessModeHighScore);
        Assert.Equal(new long[] { 1 }, GooglePlayGames.PlayGamesPlatform.ReportedScores["YOUR_HARD_MODE_LEADERBOARD_ID"]);
        Assert.Equal(new long[] { 0 }, GooglePlayGames.PlayGamesPlatform.ReportedScores["YOUR_ENDLESS_MODE_LEADERBOARD_ID"]);
        // No endless analytics event and no endless continue after a hard loss.
        Assert.Equal(analyticsEvents, GameAnalyticsSDK.GameAnalytics.ProgressionEvents.Count);
        Assert.False(Shown("UIManager/m_resultsPanel/m_endlessModeContinueForWatchingVideoButtonDummy"));
    }
}
