/*
 * Checks the saved-data store. Values of several types are written to persistentData.dat only
 * after a delay. A change made shortly before quitting is flushed on restart, and every value
 * reads back with its type. A file that is not a save is logged and loaded as empty. A well-formed
 * save holding a value type the game does not save is refused as a whole, so even its int is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PersistenceTests : GameTest
{
    [Fact]
    public void ValuesAreWrittenAfterTheDelayAndReadBackAfterARestart()
    {
        var date = new DateTime(2026, 5, 4, 3, 2, 1);
        PersistentDataManager data = PersistentDataManager.Instance;
        data.SetValue("int", 42);
        data.SetValue("bool", true);
        data.SetValue("string", "text");
        data.SetValue("list", new List<int> { 1, 2, 3 });
        data.SetValue("date", date);

        string file = Path.Combine(DataPath, "persistentData.dat");
        // The file is absent at 0.5 seconds and present by 1.1 seconds, so the write delay falls
        // between the two.
        Engine.RunSeconds(0.5f);
        Assert.False(File.Exists(file));
        Engine.RunSeconds(0.6f);
        Assert.True(File.Exists(file));
        // This change comes just before the restart, inside the delay, so only the write on quit
        // can save it.
        data.SetValue("int", 43);

        // A change less than the delay before quitting is written as the game quits.
        Restart();
        PersistentDataManager loaded = PersistentDataManager.Instance;
        // NotSame shows that the restart made a new instance, so the values below come from the
        // file.
        Assert.NotSame(data, loaded);
        Assert.Equal(43, loaded.GetValue<int>("int"));
        Assert.True(loaded.GetValue<bool>("bool"));
        Assert.Equal("text", loaded.GetValue<string>("string"));
        Assert.Equal(new List<int> { 1, 2, 3 }, loaded.GetValue<List<int>>("list"));
        Assert.Equal(date, loaded.GetValue<DateTime>("date"));
    }

    [Fact]
    public void ACorruptSaveIsLoggedAndIgnored()
    {
        // The bad file is written before Instance is first used, so the first access loads it.
        File.WriteAllText(Path.Combine(DataPath, "persistentData.dat"), "not a save");

        Assert.False(PersistentDataManager.Instance.ContainsKey("int"));
        Assert.Contains(Debug.Errors, e => e.StartsWith("Unable to deserialize persistent data"));
    }

    [Fact]
    public void ASaveHoldingATypeTheGameNeverSavesIsRefused()
    {
        var save = new Dictionary<string, object> { { "int", 42 }, { "names", new List<string> { "a" } } };
        // The game's own serializer writes a real save, so refusal comes from the string list it
        // holds, not from the file format.
        new BinaryFormatterPersistentDataSerializer().Serialize(Path.Combine(DataPath, "persistentData.dat"), save);

        Assert.False(PersistentDataManager.Instance.ContainsKey("int"));
        // The error names what the save may not hold, besides the general deserialize failure.
        Assert.Contains(Debug.Errors, e => e.StartsWith("Unable to deserialize persistent data") && e.Contains("may not hold"));
    }
}
