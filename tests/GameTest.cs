using System;
using System.IO;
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
        Debug.Quiet = true;
        Debug.Errors.Clear();
        UnityEngine.Random.InitState(1);
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Application.persistentDataPath = DataPath;
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(DataPath, true);
    }

    /// <summary> The game as the player finds it after the app closed and opened again. </summary>
    protected void Restart()
    {
        Engine.Reset();
    }
}
