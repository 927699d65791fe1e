/*
 * Checks outside services through their test doubles. Endless losses from a missed tap and from a
 * fall each report the score to the endless board. ShowLeaderboard signs the player in and prints
 * the reported board. Analytics gets a start event per game and a complete or fail event with the
 * score, keyed by level. Sharing a screenshot writes a PNG and starts an Android share chooser
 * with the image and a message. A lock screen lets only one share run at a time, and it closes
 * when the share ends or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameAnalyticsSDK;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class ServicesTests : GameTest
{
    [Fact]
    public void EndlessLossesByAMissOrAFallReportTheScore()
    {
        StartReturningPlayer();
        StartEndless();
        // A tapped match first gives a positive score, which the missed tap in LoseEndless then
        // reports.
        TapAnyMatch();
        int scoreAtMiss = Gameplay.CurrentScore;
        LoseEndless();
        Find<ResultsPanel>().OnExitButtonClick();
        // Leaving the results leads into another game, which is lost by letting rings fall within
        // 15 seconds. That second loss reports 0, after the first report.
        RunUntil(() => State == GameState.ResultScreen, 15);

        Assert.True(scoreAtMiss > 0);
        Assert.Equal(new long[] { scoreAtMiss, 0 }, PlayGamesPlatform.ReportedScores["YOUR_ENDLESS_MODE_LEADERBOARD_ID"]);
    }

    [Fact]
    public void ShowLeaderboardSignsInAndShowsTheBoards()
    {
        StartReturningPlayer();
        // Console output is captured with debug logging turned on. The finally block restores both
        // even if a call throws, so later tests keep the quiet console they expect.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Debug.Quiet = false;
        try
        {
            GameCenterManager.Instance.ReportScore(7);
            GameCenterManager.Instance.ShowLeaderboard();
        }
        finally
        {
            Debug.Quiet = true;
            Console.SetOut(console);
        }

        Assert.True(Social.localUser.authenticated);
        // The printed board lists the score of 7 reported just before it was shown.
        Assert.Contains("YOUR_ENDLESS_MODE_LEADERBOARD_ID: 7", output.ToString());
    }

    [Fact]
    public void AGameSendsStartACompletedLevelCompleteAndALossFail()
    {
        StartReturningPlayer();
        Engine.RunSeconds(0.2f);
        StartEndless();
        CompleteEndlessLevel();
        int completedScore = Gameplay.CurrentScore;
        Find<ResultsPanel>().OnExitButtonClick();
        Engine.RunFrame();
        TapAnyMatch();
        LoseEndless();

        List<GameAnalytics.ProgressionEvent> events = GameAnalytics.ProgressionEvents;
        // Start events carry no score, while complete and fail carry the score at that moment. The
        // completed game moves the next game on to Level2.
        Assert.Equal(new[] { GAProgressionStatus.Start, GAProgressionStatus.Complete, GAProgressionStatus.Start, GAProgressionStatus.Fail }, events.Select(e => e.Status));
        Assert.Equal(new int?[] { null, completedScore, null, Gameplay.CurrentScore }, events.Select(e => e.Score));
        Assert.Equal(new[] { "Level1", "Level1", "Level2", "Level2" }, events.Select(e => e.Progression01));
        Assert.True(Gameplay.CurrentScore > completedScore);
    }

    [Fact]
    public void ShareScreenshotWritesTheCaptureAndStartsTheShareChooser()
    {
        StartReturningPlayer();
        SharingManager.Instance.ShareScreenshot();
        // The share finishes over later frames, so the test waits up to 3 seconds for the chooser.
        RunUntil(() => AndroidJavaObject.LastStartedChooser != null, 3);

        string screenshot = Path.Combine(DataPath, "screenshot.png");
        Assert.True(File.Exists(screenshot));
        AndroidJavaObject chooser = AndroidJavaObject.LastStartedChooser;
        Assert.Equal("android.intent.action.CHOOSER", chooser.Action);
        var intent = (AndroidJavaObject)chooser.Extras["android.intent.extra.INTENT"];
        Assert.Equal("android.intent.action.SEND", intent.Action);
        Assert.Equal("image/png", intent.Type);
        // The shared stream is a file URI pointing at the written screenshot.
        Assert.Equal("file://" + screenshot, ((AndroidJavaObject)intent.Extras["android.intent.extra.STREAM"]).Uri);
        Assert.StartsWith("Can you beat my score?", (string)intent.Extras["android.intent.extra.TEXT"]);
        // The lock screen is removed once the chooser has started.
        Assert.Null(Find<UILockScreen>());
    }

    [Fact]
    public void ASecondShareWhileOneRunsIsIgnoredAndOneAfterItIsNot()
    {
        StartReturningPlayer();
        SharingManager.Instance.ShareScreenshot();
        Engine.RunFrame();
        // The second call comes a frame into the first share, and a single lock screen shows that
        // it was turned away.
        SharingManager.Instance.ShareScreenshot();
        Engine.RunFrame();
        Assert.Single(FindAll<UILockScreen>());
        RunUntil(() => AndroidJavaObject.LastStartedChooser != null, 3);

        // The marker is cleared, and two more seconds pass with no new chooser, so the refused
        // call did not start later.
        AndroidJavaObject.LastStartedChooser = null;
        Engine.RunSeconds(2);
        Assert.Null(AndroidJavaObject.LastStartedChooser);

        SharingManager.Instance.ShareScreenshot();
        RunUntil(() => AndroidJavaObject.LastStartedChooser != null, 3);
    }

    [Fact]
    public void AShareThatTheDeviceRefusesClosesTheLockScreenAndTheNextShareRuns()
    {
        StartReturningPlayer();
        // The set failure makes starting the activity throw. The test finds the exception in the
        // engine's list and clears it, then checks that the lock screen closed a frame later.
        AndroidJavaObject.StartActivityFailure = new InvalidOperationException("file URI exposed beyond app");
        SharingManager.Instance.ShareScreenshot();
        RunUntil(() => Engine.Exceptions.Count > 0, 3);
        Assert.Equal("file URI exposed beyond app", Engine.Exceptions.Single().Message);
        Engine.Exceptions.Clear();
        Engine.RunFrame();
        Assert.Null(Find<UILockScreen>());

        AndroidJavaObject.StartActivityFailure = null;
        // With the failure removed, a new share runs, so the failed one left nothing blocking.
        SharingManager.Instance.ShareScreenshot();
        RunUntil(() => AndroidJavaObject.LastStartedChooser != null, 3);
    }
}
