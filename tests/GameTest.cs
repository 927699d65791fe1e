using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary> Every test starts from a fresh engine, a fixed seed and its own save folder. </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath;

    protected GameTest()
    {
        Engine.Reset();
        AppLovin.Reset();
        UnityEngine.Purchasing.UnityPurchasing.Reset();
        GooglePlayGames.PlayGamesPlatform.Reset();
        GameAnalyticsSDK.GameAnalytics.Reset();
        AndroidJavaObject.Reset();
        Application.OpenedURLs.Clear();
        Application.platform = RuntimePlatform.Android;
        Application.systemLanguage = SystemLanguage.English;
        Debug.Quiet = true;
        Debug.Errors.Clear();
        UnityEngine.Random.InitState(1);
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.persistentDataPath = DataPath;
    }

    public void Dispose()
    {
        Exception[] thrown = Engine.Exceptions.ToArray();
        Engine.Reset();
        Directory.Delete(DataPath, true);
        // Unity logs what its callbacks throw and goes on; a test must not hide such a fault.
        Assert.Empty(thrown);
    }

    protected GameplayManager Gameplay { get { return GameplayManager.Instance; } }

    protected GameState State { get { return MainManager.Instance.GameState; } }

    /// <summary> The game as the player finds it after the app closed and opened again. </summary>
    protected void Restart()
    {
        // Quitting writes a save that is still due.
        Engine.Quit();
        Start();
    }

    /// <summary> The start as the host runs it, and its first frame. </summary>
    protected void Start()
    {
        GameStart.Load();
        Engine.RunFrame();
    }

    /// <summary> A returning player: a best score above 1 keeps the tutorial away. </summary>
    protected void StartReturningPlayer(int bestScore = 2)
    {
        PersistentDataManager.Instance.SetValue("HighScore", bestScore);
        Start();
    }

    protected T Find<T>() where T : Component
    {
        return Engine.SceneObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    protected List<T> FindAll<T>() where T : Component
    {
        return Engine.SceneObjects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).Where(c => c != null).ToList();
    }

    protected GameObject Ui(string path)
    {
        return Engine.SceneObjects.FirstOrDefault(go => PathOf(go) == "Canvas/" + path);
    }

    protected string Text(string path)
    {
        return Ui(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    protected bool Shown(string path)
    {
        GameObject go = Ui(path);
        return go != null && go.activeInHierarchy;
    }

    private static string PathOf(GameObject go)
    {
        return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
    }

    /// <summary> Runs frames until the condition holds; fails after the time limit. </summary>
    protected void RunUntil(Func<bool> condition, float seconds = 30)
    {
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            if (condition())
            {
                return;
            }
            Engine.RunFrame();
        }
        Assert.True(condition(), "condition not met within " + seconds + " s");
    }

    /// <summary> The segments that a tap now would resolve the current ring against. </summary>
    protected List<ColumnSegment> TouchedSegments()
    {
        Ring ring = Gameplay.CurrentRing;
        if (ring == null)
        {
            return new List<ColumnSegment>();
        }
        float y = ring.transform.position.y;
        return Gameplay.Column.GetSegmentsTouchingHeightRange(y, y + Gameplay.CurrentRingHeight).Where(s => !s.IsShrinked).ToList();
    }

    /// <summary> The same-type run that a segment is part of, from the column's order. </summary>
    protected int RunLength(ColumnSegment segment)
    {
        List<ColumnSegment> column = Gameplay.Column.GetComponentsInChildren<ColumnSegment>().OrderBy(s => s.transform.position.y).ToList();
        int index = column.IndexOf(segment);
        int length = 1;
        for (int i = index - 1; i >= 0 && column[i].Entity.Type == segment.Entity.Type; i--)
        {
            length++;
        }
        for (int i = index + 1; i < column.Count && column[i].Entity.Type == segment.Entity.Type; i++)
        {
            length++;
        }
        return length;
    }

    /// <summary> Waits until the current ring takes taps and the touched segments pass the check, then taps. </summary>
    protected void TapWhen(Func<Ring, List<ColumnSegment>, bool> check, float seconds = 30)
    {
        Ring current = null;
        float currentSince = 0;
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            Ring ring = Gameplay.CurrentRing;
            if (ring != current)
            {
                current = ring;
                currentSince = Time.time;
            }
            if (ring != null && !Gameplay.IsPaused && Time.time - currentSince > SettingsManager.Instance.InputLockingDelayAfterRingSpawn + 0.02f && check(ring, TouchedSegments()))
            {
                Engine.Tap();
                Engine.RunFrame();
                return;
            }
            Engine.RunFrame();
        }
        Assert.Fail("no tap chance within " + seconds + " s");
    }

    /// <summary> Taps as soon as the ring touches a segment of its own type, so the game goes on. </summary>
    protected void TapAnyMatch()
    {
        TapWhen((ring, segments) => segments.Exists(s => s.Entity.Type == ring.Entity.Type));
    }

    /// <summary> Rebuilds the column from the current skin's entities, bottom to top, and sets the falling ring's entity. </summary>
    protected void Arrange(int ring, params int[] segments)
    {
        List<Entity> entities = Gameplay.CurrentSkin.Entities;
        Gameplay.Column.Clear();
        foreach (int index in segments)
        {
            Gameplay.Column.GenerateSegment(entities[index], animated: false);
        }
        Gameplay.RespawnCurrentRing(entities[ring]);
    }

    /// <summary> Loses an endless game by a miss, and lets the results settle. </summary>
    protected void LoseEndless()
    {
        RunUntil(() => Gameplay.CurrentRing != null && !Gameplay.IsPaused);
        Arrange(0, 1, 2, 1, 3, 1, 2, 3, 1);
        TapWhen((ring, segments) => segments.Count > 0 && !segments.Exists(s => s.Entity.Type == ring.Entity.Type));
        Assert.Equal(GameState.ResultScreen, State);
        Engine.RunSeconds(0.6f);
    }

    /// <summary> Completes the endless level: the column is down to one matching segment and nothing is left to spawn. </summary>
    protected void CompleteEndlessLevel()
    {
        Gameplay.SegmentsLeftToSpawnInEndlessMode = 0;
        Arrange(0, 0);
        TapWhen(AllMatch);
    }

    protected void StartEndless()
    {
        Find<MainMenuPanel>().OnStartButtonClick();
        Engine.RunFrame();
    }

    /// <summary> Once the column has settled, rebuilds it with a run of the ring's type on top and taps when the ring touches only that run. </summary>
    protected void Match(int run)
    {
        Settle();
        Arrange(0, Enumerable.Range(0, Math.Max(0, 8 - run)).Select(i => 1 + i % 3).Concat(Enumerable.Repeat(0, run)).ToArray());
        TapWhen(AllMatch);
        Engine.RunFrame();
    }

    protected void Settle()
    {
        Engine.RunSeconds(0.7f);
        RunUntil(() => Gameplay.CurrentRing != null);
    }

    protected void Pause()
    {
        RunUntil(() => !Gameplay.IsPaused);
        Find<GameplayPanel>().OnPauseButtonClick();
        Engine.RunFrame();
        Assert.Equal(GameState.Pause, State);
        Assert.True(Gameplay.IsPaused);
    }

    protected void ClosePreview()
    {
        Find<LevelGoalsPreviewPanel>().OnCloseButtonClick();
        Engine.RunFrame();
    }

    /// <summary> The column's entity types, bottom to top. </summary>
    protected int[] ColumnTypes()
    {
        return Gameplay.Column.GetComponentsInChildren<ColumnSegment>().OrderBy(s => s.transform.position.y).Select(s => s.Entity.Type).ToArray();
    }

    /// <summary> The child of a list element or panel with that name. </summary>
    protected static GameObject Child(Component element, string name)
    {
        return element.transform.Cast<Transform>().Single(t => t.name == name).gameObject;
    }

    /// <summary> Every touched segment has the ring's type. </summary>
    protected static bool AllMatch(Ring ring, List<ColumnSegment> segments)
    {
        return segments.Count > 0 && segments.TrueForAll(s => s.Entity.Type == ring.Entity.Type);
    }
}
