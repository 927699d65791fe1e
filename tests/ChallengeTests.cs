/*
 * Checks challenge mode: the level list and its locks, goal previews, points and combo goals,
 * rewards paid only on a first completion, and the stack of wasted rings with its limit plane.
 * Tests open a level through the main menu and its list row, then close the goals preview to start
 * play. They then build columns with Match and Miss so each tap lands on a chosen run. Row finds a
 * list element by level id, and Marked reports whether a named child is active, which is how lock
 * and completion marks are read. StartUnlocked saves every level id as unlocked before the start,
 * and one test rewrites a level's combo goal in SettingsManager before playing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ChallengeTests : GameTest
{
    [Fact]
    public void TheLevelListOpensUnlockedLevelsAndOnlyTheFirstCompletionPaysAndUnlocksTheNext()
    {
        StartReturningPlayer();
        Find<MainMenuPanel>().OnLevelSelectionButtonClick();
        Engine.RunFrame();
        Assert.Equal("0", Text("UIManager/m_levelSelectionPanel/m_completedLevelsCount"));
        Assert.Equal("3", Text("UIManager/m_levelSelectionPanel/m_totalLevelsCount"));
        // At first only level 1 is unlocked, so its locked mark alone is off.
        Assert.Equal(new[] { false, true, true }, new[] { 1, 2, 3 }.Select(id => Marked(Row(id), "m_lockedDummy")));
        Assert.DoesNotContain(FindAll<LevelListElement>(), e => Marked(e, "m_completedDummy"));

        // A locked row does nothing: the state stays on level selection.
        Row(2).OnElementListClick();
        Engine.RunFrame();
        Assert.Equal(GameState.LevelSelectionScreen, State);

        Row(1).OnElementListClick();
        Engine.RunFrame();
        Assert.Equal(GameState.LevelGoalsPreview, State);
        Assert.Equal("Level 1", Text("UIManager/m_levelGoalsPreviewPanel/m_levelText"));
        Assert.Equal("Score 30 points 0/30", Text("UIManager/m_levelGoalsPreviewPanel/m_goalsGroup/m_listGoalsListElementPrefab(Clone)/m_description"));
        ClosePreview();
        Assert.Equal(GameState.ChallengeGameplay, State);

        // The score counts segments; the points goal is reached at its target, not before.
        Match(29);
        Assert.Equal(GameState.ChallengeGameplay, State);
        Match(1);
        Assert.Equal(GameState.ResultScreen, State);
        Assert.True(Shown("UIManager/m_resultsPanel"));
        // The first completion of level 1 pays 50.
        Assert.Equal(50, Gameplay.CurrentMoney);

        Find<ResultsPanel>().OnExitButtonClick();
        Engine.RunFrame();
        Assert.Equal("1", Text("UIManager/m_levelSelectionPanel/m_completedLevelsCount"));
        Assert.True(Marked(Row(1), "m_completedDummy"));
        Assert.Equal(new[] { false, false, true }, new[] { 1, 2, 3 }.Select(id => Marked(Row(id), "m_lockedDummy")));

        Row(1).OnElementListClick();
        Engine.RunFrame();
        ClosePreview();
        // A replay that completes level 1 again leaves the money at 50, so only the first
        // completion pays.
        Match(30);
        Assert.Equal(GameState.ResultScreen, State);
        Assert.Equal(50, Gameplay.CurrentMoney);

        Find<ResultsPanel>().OnExitButtonClick();
        Engine.RunFrame();
        Row(2).OnElementListClick();
        Engine.RunFrame();
        ClosePreview();
        Assert.Equal(GameState.ChallengeGameplay, State);
        // Level 2, unlocked by the first completion, starts with two wasted rings.
        Assert.Equal(2, Gameplay.CurrentWastedRings.Count);
    }

    [Fact]
    public void ComboGoalsCountAnyOrExactCombosAndTheLevelEndsWhenEveryGoalIsReached()
    {
        StartUnlocked();
        PlayLevel(2);
        Goal any = Gameplay.CurrentLevel.Goals[0], exact = Gameplay.CurrentLevel.Goals[1];

        // A combo of 4 counts toward the any-size goal but not toward the goal of exactly 3.
        Match(4);
        Assert.Equal("Make 2 combos 1/2", any.GetGoalDescription());
        Assert.Equal("Make 1 combos of exactly 3 segments 0/1", exact.GetGoalDescription());
        // The any-size goal is reached, but the level goes on because the exact goal is still
        // open.
        Match(4);
        Assert.True(any.IsGoalReached());
        Assert.Equal(GameState.ChallengeGameplay, State);

        // The combo of 3 meets the exact goal and ends the level; the any-size goal stays at 2/2
        // instead of going past its target, and the level pays 75.
        Match(3);
        Assert.Equal("Make 2 combos 2/2", any.GetGoalDescription());
        Assert.Equal(GameState.ResultScreen, State);
        Assert.Equal(75, Gameplay.CurrentMoney);

        // A replay counts its goals afresh, each combo once.
        Find<ResultsPanel>().OnExitButtonClick();
        Engine.RunFrame();
        Row(2).OnElementListClick();
        Engine.RunFrame();
        ClosePreview();
        // The goal objects taken before the replay are the ones counted again from zero, so a
        // level reuses its goal instances across plays.
        Match(3);
        Assert.Equal("Make 2 combos 1/2", any.GetGoalDescription());
        Assert.Equal(GameState.ChallengeGameplay, State);
    }

    [Fact]
    public void AMinimumComboGoalInARowCountsCombosOfAtLeastItsSizeAndASingleRingResetsIt()
    {
        StartUnlocked();
        // No level in the scene has this form, so level 2's first goal takes it.
        ComboGoal goal = SettingsManager.Instance.Levels.Find(l => l.Id == 2).ComboGoals[0];
        goal.InRow = true;
        // The goal now asks for 2 combos of at least 4 segments, in a row.
        goal.WantedRingsAmount = 4;
        PlayLevel(2);
        Assert.Equal("Make 2 combos of 4 or more segments in a row", goal.GetGoalDescription());

        // The level's other goal, one combo of exactly 3, is reached first; then the level ends
        // with the second counted combo.
        Match(3);
        Match(5);
        Assert.Equal(GameState.ChallengeGameplay, State);
        // A single-ring match resets the row, so the next combo of 5 counts as the first again.
        Match(1);
        Match(5);
        Assert.Equal(GameState.ChallengeGameplay, State);
        // A combo of 4 meets the minimum and is the second in a row, which ends the level.
        Match(4);
        Assert.Equal(GameState.ResultScreen, State);
    }

    [Fact]
    public void FiveResolvedRingsInARowRemoveAWastedRingAndAFreeRodCompletesTheLevel()
    {
        StartUnlocked();
        PlayLevel(3);
        Assert.Equal(3, Gameplay.CurrentWastedRings.Count);
        // Call it r: each run of r resolved rings takes one ring off the wasted stack.
        int resolvedInARow = SettingsManager.Instance.ResolvedRingsInARowToRemoveWastedRing;

        // r − 1 matches and then a miss: the miss adds a wasted ring (3 to 4) and starts the count
        // over.
        Repeat(resolvedInARow - 1, () => Match(1));
        Miss();
        Assert.Equal(4, Gameplay.CurrentWastedRings.Count);
        // Another r − 1 matches leave the stack at 4, and the r-th removes one, back to 3.
        Repeat(resolvedInARow - 1, () => Match(1));
        Assert.Equal(4, Gameplay.CurrentWastedRings.Count);
        Match(1);
        Assert.Equal(3, Gameplay.CurrentWastedRings.Count);

        // 3r − 1 more matches remove two rings (at r and 2r), leaving one ring and r − 1 counted;
        // the next match removes the last ring, which completes the level and pays 100.
        Repeat(3 * resolvedInARow - 1, () => Match(1));
        Assert.Single(Gameplay.CurrentWastedRings);
        Assert.Equal(GameState.ChallengeGameplay, State);
        Match(1);
        Assert.Empty(Gameplay.CurrentWastedRings);
        Assert.Equal(GameState.ResultScreen, State);
        Assert.Equal(100, Gameplay.CurrentMoney);
    }

    [Fact]
    public void TheLimitPlaneRisesWithTheWastedRingsAndTheirOverflowLosesTheLevel()
    {
        StartUnlocked();
        PlayLevel(3);
        float ringHeight = Gameplay.CurrentRingHeight;
        // The plane sits at the wasted count times the ring height plus a tenth of a ring: 3.1
        // ring heights at the start of level 3.
        Assert.Equal(3 * ringHeight + 0.1f * ringHeight, Gameplay.GetLimitPlaneHeight(), 3);

        // A ring that falls past the plane joins the stack, as a missed one does.
        RunUntil(() => Gameplay.CurrentWastedRings.Count == 4);
        // Each miss from here adds one ring, 5 through 8, and the plane rises with the stack.
        for (int wasted = 5; wasted <= 8; wasted++)
        {
            Miss();
            Assert.Equal(wasted, Gameplay.CurrentWastedRings.Count);
        }
        Assert.Equal(8 * ringHeight + 0.1f * ringHeight, Gameplay.GetLimitPlaneHeight(), 3);
        Assert.Equal(GameState.ChallengeGameplay, State);

        // 8 rings of 0.8 reach 6.48 and 9 reach 7.28; the column of 8 segments of 1 allows 7.
        Miss();
        Assert.Equal(GameState.ResultScreen, State);
        // A lost level pays nothing and records no completion.
        Assert.Equal(0, Gameplay.CurrentMoney);
        Assert.Empty(Gameplay.CompletedLevels);
    }

    private LevelListElement Row(int levelId)
    {
        // Single fails the test unless exactly one active row has the id.
        return FindAll<LevelListElement>().Single(e => e.CurrentLevelId == levelId);
    }

    private static bool Marked(Component element, string mark)
    {
        // activeSelf reads the child's own flag, not whether it is visible through its parents.
        return Child(element, mark).activeSelf;
    }

    /// <summary> A returning player whose save has every level unlocked. </summary>
    private void StartUnlocked()
    {
        // The ids are saved before StartReturningPlayer so that the load sees every level
        // unlocked.
        PersistentDataManager.Instance.SetValue("UnlockedLevelsIds", new List<int> { 1, 2, 3 });
        StartReturningPlayer();
    }

    private void PlayLevel(int levelId)
    {
        Find<MainMenuPanel>().OnLevelSelectionButtonClick();
        Engine.RunFrame();
        Row(levelId).OnElementListClick();
        Engine.RunFrame();
        ClosePreview();
    }

    private static void Repeat(int times, Action action)
    {
        for (int i = 0; i < times; i++)
        {
            action();
        }
    }

    /// <summary> Taps when the ring touches a column that holds none of its type. </summary>
    private void Miss()
    {
        Settle();
        // The ring is entity 0 and the eight segments cycle through entities 1, 2, 3, so nothing
        // the ring touches matches it.
        Arrange(0, Enumerable.Range(0, 8).Select(i => 1 + i % 3).ToArray());
        // Taps on the first chance the ring touches any segment, which is always a mismatch here.
        TapWhen((ring, segments) => segments.Count > 0);
        Engine.RunFrame();
    }
}
