/*
 * Checks the first-run tutorial. A new player's first endless game gets a scripted column and a
 * ring of type 3. At each of three stages, time stops until the stage screen is tapped; the tap
 * scores and restarts time. After the last stage the tutorial object is gone and input works. A
 * saved best above one keeps the tutorial away. Hard games played before and after the tutorial's
 * endless game take taps normally, and pause and resume keep the tutorial column and its next
 * stage.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
    /// <summary>
    /// These are the entity types the tutorial's column holds, in the order ColumnTypes returns
    /// them.
    /// </summary>
    private static readonly int[] Scripted = { 1, 2, 1, 1, 2, 2, 3, 2, 2, 1 };

    [Fact]
    public void OnAFirstRunTheTutorialStopsTimeAtThreeStagesThenPlayGoesOn()
    {
        Start();
        TutorialManager tutorial = Find<TutorialManager>();
        StartEndless();
        Assert.Equal(Scripted, ColumnTypes());
        Assert.Equal(3, Gameplay.CurrentRing.Entity.Type);

        // Each stage's tap handler is at index stage - 1.
        Action[] taps = { tutorial.OnStage1ScreenTap, tutorial.OnStage2ScreenTap, tutorial.OnStage3ScreenTap };
        for (int stage = 1; stage <= 3; stage++)
        {
            string screen = "TutorialManager/m_stage" + stage + "Screen";
            RunUntil(() => Shown(screen));
            // Time scale is 0 and the ring stays at the same height for a full second while a
            // stage screen is shown.
            Assert.Equal(0, Time.timeScale);
            float height = Gameplay.CurrentRing.transform.position.y;
            Engine.RunSeconds(1);
            Assert.Equal(height, Gameplay.CurrentRing.transform.position.y);
            int score = Gameplay.CurrentScore;

            taps[stage - 1]();
            Engine.RunFrame();
            Assert.False(Shown(screen));
            // The stage tap itself scores and restarts time.
            Assert.True(Gameplay.CurrentScore > score);
            Assert.True(Time.timeScale > 0);
        }

        // After stage 3 the TutorialManager object is gone and input handling is back on.
        Assert.Null(Ui("TutorialManager"));
        Assert.True(InputManager.Instance.IsInputHandlingEnabled);
        int before = Gameplay.CurrentScore;
        TapAnyMatch();
        Assert.True(Gameplay.CurrentScore > before);
    }

    [Fact]
    public void OnlyABestScoreAboveOneKeepsTheTutorialAway()
    {
        // A saved best of 1 still brings the tutorial; a best of 2 after the restart removes it.
        StartReturningPlayer(1);
        Assert.NotNull(Ui("TutorialManager"));

        PersistentDataManager.Instance.SetValue("HighScore", 2);
        Restart();
        Assert.Null(Ui("TutorialManager"));
        Assert.True(InputManager.Instance.IsInputHandlingEnabled);
        StartEndless();
        // Without the tutorial, the endless column is not the scripted one.
        Assert.NotEqual(Scripted, ColumnTypes());
    }

    [Fact]
    public void ANewPlayersHardGamesTakeTapsBeforeAndAfterTheTutorialsEndlessGame()
    {
        Start();
        PlayHardGameAndExit();
        StartEndless();
        Assert.Equal(Scripted, ColumnTypes());
        // During the tutorial's endless game, input handling is off.
        Assert.False(InputManager.Instance.IsInputHandlingEnabled);
        Pause();
        Find<PausePanel>().OnExitButtonClick();
        Engine.RunFrame();
        // The second hard game runs after the tutorial game was left through pause, and still
        // scores from a tap.
        PlayHardGameAndExit();
    }

    [Fact]
    public void PauseAndResumeInTheTutorialKeepItsColumnAndItsNextStage()
    {
        Start();
        TutorialManager tutorial = Find<TutorialManager>();
        StartEndless();
        RunUntil(() => Shown("TutorialManager/m_stage1Screen"));
        tutorial.OnStage1ScreenTap();
        Engine.RunSeconds(0.5f);
        // The column is read half a second after stage 1 and must come back unchanged after pause
        // and resume.
        int[] column = ColumnTypes();

        Pause();
        Find<PausePanel>().OnResumeButtonClick();
        Engine.RunFrame();
        Assert.Equal(column, ColumnTypes());
        RunUntil(() => Shown("TutorialManager/m_stage2Screen"));
        int score = Gameplay.CurrentScore;
        tutorial.OnStage2ScreenTap();
        Engine.RunFrame();
        // The stage-2 tap still scores more than one point after the resume.
        Assert.True(Gameplay.CurrentScore > score + 1);
    }

    private void PlayHardGameAndExit()
    {
        Find<MainMenuPanel>().OnHardModeButtonClick();
        Engine.RunFrame();
        // The same pattern and timing as the hard-mode test give exactly one point.
        RunUntil(() => Gameplay.CurrentRing != null && Gameplay.CurrentRing.transform.position.y > 10);
        Arrange(0, 1, 2, 3, 1, 2, 3, 1, 0);
        TapWhen(AllMatch);
        Assert.Equal(1, Gameplay.CurrentScore);
        Pause();
        Find<PausePanel>().OnExitButtonClick();
        Engine.RunFrame();
    }
}
