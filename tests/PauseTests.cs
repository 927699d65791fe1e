/*
 * Checks the pause panel in each game mode. Pausing freezes the falling ring. Resume, restart and
 * exit are checked for endless, challenge and hard games: restart keeps the mode and zeroes the
 * score, exit returns to the main menu, and a challenge returns to the level list. For a
 * challenge, the goals are listed on the pause panel, and a restart goes back through the goals
 * preview with fresh goal progress. StatesDuring gathers the game-state events raised by one
 * action and the frame after it, to show that resume raises only the mode's own state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PauseTests : GameTest
{
    [Fact]
    public void PauseStopsAnEndlessGameAndResumesRestartsOrExitsToTheMainMenu()
    {
        StartReturningPlayer();
        StartEndless();
        Engine.RunSeconds(2);
        Pause();
        Assert.True(Shown("UIManager/m_pausePanel"));
        float height = Gameplay.CurrentRing.transform.position.y;
        Engine.RunSeconds(1);
        // The ring's height is unchanged after a second of engine time while paused.
        Assert.Equal(height, Gameplay.CurrentRing.transform.position.y);

        // Resume raises exactly one state event, the endless gameplay state.
        Assert.Equal(new[] { GameState.EndlessGameplay }, StatesDuring(() => Find<PausePanel>().OnResumeButtonClick()));
        Assert.True(Shown("UIManager/m_gameplayPanel"));
        // A tenth of a second after resume, the ring has fallen below its paused height.
        Engine.RunSeconds(0.1f);
        Assert.True(Gameplay.CurrentRing.transform.position.y < height);

        Match(1);
        Pause();
        // Restarting from pause keeps endless mode and starts from a zero score.
        Find<PausePanel>().OnRestartButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.EndlessGameplay, State);
        Assert.Equal(GameplayManager.GameMode.Endless, Gameplay.CurrentGameMode);
        Assert.Equal(0, Gameplay.CurrentScore);

        Match(3);
        int best = Gameplay.EndlessModeHighScore;
        // A best above 2 means this game beat the returning player's saved 2. The restart then
        // shows that the new best was saved when exiting through pause.
        Assert.True(best > 2);
        Pause();
        Find<PausePanel>().OnExitButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.MainMenu, State);
        Restart();
        Assert.Equal(best, Gameplay.EndlessModeHighScore);
    }

    [Fact]
    public void PauseInAChallengeListsTheGoalsAndRestartsToThePreviewOrExitsToTheLevelList()
    {
        // Levels 1 and 2 are unlocked so the list has a row for level 2, and Single makes sure
        // there is exactly one.
        PersistentDataManager.Instance.SetValue("UnlockedLevelsIds", new List<int> { 1, 2 });
        StartReturningPlayer();
        Find<MainMenuPanel>().OnLevelSelectionButtonClick();
        Engine.RunFrame();
        FindAll<LevelListElement>().Single(e => e.CurrentLevelId == 2).OnElementListClick();
        Engine.RunFrame();
        ClosePreview();
        Match(3);

        Pause();
        List<GoalsListElement> goals = FindAll<GoalsListElement>();
        // The descriptions carry their progress counts, read from each element's m_description
        // child.
        Assert.Equal(new[] { "Make 2 combos 1/2", "Make 1 combos of exactly 3 segments 1/1" }, goals.Select(g => Child(g, "m_description").GetComponent<UnityEngine.UI.Text>().text));
        // The goal elements are parented under the pause panel itself.
        Assert.All(goals, g => Assert.Equal(Find<PausePanel>().transform, g.transform.parent));
        // The done and not-done marks mirror the progress in the descriptions, and no preview mark
        // is on while shown on the pause panel.
        Assert.Equal(new[] { false, true }, goals.Select(g => Child(g, "m_doneCheckmarkDummy").activeSelf));
        Assert.Equal(new[] { true, false }, goals.Select(g => Child(g, "m_notDoneCheckmarkDummy").activeSelf));
        Assert.DoesNotContain(goals, g => Child(g, "m_previewCheckmarkDummy").activeSelf);

        // Resume raises no passing endless state, which the tutorial would answer.
        Assert.Equal(new[] { GameState.ChallengeGameplay }, StatesDuring(() => Find<PausePanel>().OnResumeButtonClick()));
        Assert.False(Gameplay.IsPaused);

        Pause();
        Find<PausePanel>().OnRestartButtonClick();
        Engine.RunFrame();
        // A challenge restart goes back to the goals preview, not straight into play, with the
        // score zeroed and two wasted rings listed.
        Assert.Equal(GameState.LevelGoalsPreview, State);
        Assert.Equal("Level 2", Text("UIManager/m_levelGoalsPreviewPanel/m_levelText"));
        Assert.Equal(0, Gameplay.CurrentScore);
        Assert.Equal(2, Gameplay.CurrentWastedRings.Count);
        ClosePreview();
        // The restarted goals count each combo once.
        Match(3);
        // After the restart and a second Match(3) the first goal reads 1/2 again, not 2/2, so
        // progress from before the restart is not carried over.
        Assert.Equal("Make 2 combos 1/2", Gameplay.CurrentLevel.Goals[0].GetGoalDescription());

        Pause();
        Find<PausePanel>().OnExitButtonClick();
        Engine.RunFrame();
        // Leaving a challenge through pause lands on the level list rather than the main menu.
        Assert.Equal(GameState.LevelSelectionScreen, State);
    }

    [Fact]
    public void PauseInHardModeResumesRestartsHardModeOrExitsToTheMainMenu()
    {
        StartReturningPlayer();
        Find<MainMenuPanel>().OnHardModeButtonClick();
        Engine.RunFrame();
        Engine.RunSeconds(2);
        Pause();
        // A hard-mode resume raises only the hard gameplay state and clears the paused flag.
        Assert.Equal(new[] { GameState.HardGameplay }, StatesDuring(() => Find<PausePanel>().OnResumeButtonClick()));
        Assert.False(Gameplay.IsPaused);

        Match(1);
        Pause();
        Find<PausePanel>().OnRestartButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.HardGameplay, State);
        Assert.Equal(GameplayManager.GameMode.Hard, Gameplay.CurrentGameMode);
        Assert.Equal(0, Gameplay.CurrentScore);

        Pause();
        Find<PausePanel>().OnExitButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.MainMenu, State);
    }

    /// <summary>
    /// StatesDuring subscribes before running the action, then runs one frame so that state changes
    /// raised on the next update are included. It unsubscribes afterwards, so later steps do not
    /// keep adding to the list.
    /// </summary>
    private List<GameState> StatesDuring(Action action)
    {
        var states = new List<GameState>();
        // The delegate is kept in a local, so the same instance is both added and removed.
        Action<GameState> record = states.Add;
        MainManager.Instance.EventGameStateChanged += record;
        action();
        Engine.RunFrame();
        MainManager.Instance.EventGameStateChanged -= record;
        return states;
    }
}
