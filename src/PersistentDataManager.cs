using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary> Saves and loads game's settings to and from Persistent Data folder. </summary>
public class PersistentDataManager : SingletonGameObject<PersistentDataManager>
{
    #region Private And Protected Methods

    /// <summary> Serializes specified data. </summary>
    private void SaveData()
    {
        var saveFilePath = Application.persistentDataPath + "/" + PersistentDataFileName;

        try
        {
            // On failure the save is retried every SaveToDiskDelay seconds until it succeeds. Each
            // retry writes the dictionary as it is then.
            m_serializer.Serialize(saveFilePath, m_persistentData);
        }
        catch (System.Exception exception)
        {
            Debug.LogError("Unable to serialize persistent data. Retry in 1 second. Exception: " + exception.Message + ", trace:\n" + exception.StackTrace);

            //At least try to serialize data later
            CoroutineRunner.Instance.ExecuteAfterDelay(SaveData, SaveToDiskDelay);
        }
    }

    /// <summary> Deserializes and loads data. </summary>
    private void LoadData()
    {
        var saveFilePath = Application.persistentDataPath + "/" + PersistentDataFileName;
        
        if (File.Exists(saveFilePath))
        {
            try
            {
                // The whole dictionary is replaced. If loading fails, the empty dictionary stays
                // and callers get their defaults.
                m_persistentData = m_serializer.Deserialize<Dictionary<string, object>>(saveFilePath);
            }
            catch (System.Exception exception)
            {
                Debug.LogError("Unable to deserialize persistent data, exception: " + exception.Message  + ", trace:\n" + exception.StackTrace);
                return;
            }
        }
        else
        {
            //no saved data, use defaults without errors and warnings
        }
    }

    #endregion Private And Protected Methods


    #region Private And Protected Data

    /// <summary> Used to serialize data. </summary>
    private IPersistentDataSerializer m_serializer;

    /// <summary> Settings file name. </summary>
    private const string PersistentDataFileName = "persistentData.dat";
    
    /// <summary> Delay between request to save data to disk and actual file writing. </summary>
    private const float SaveToDiskDelay = 1.0f;

    /// <summary> Data to serialize. </summary>
    private Dictionary<string, object> m_persistentData = new Dictionary<string, object>();

    /// <summary> <c>True</c> if request to save data to disk has been issued, and has not been proccessed yet. </summary>
    private bool m_saveToDiskTriggered;

    /// <summary> Delay before actual file save operation. Each time data is changed, delay is reset. Thus, save to disk will be skipped until change requests stops coming. </summary>
    private float m_saveToDiskTimeRemaining = SaveToDiskDelay;

    #endregion Private And Protected data


    #region MonoBehaviour Methods

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void Init()
    {
        base.Init();

        // The serializer must be set before LoadData uses it.
        m_serializer = new BinaryFormatterPersistentDataSerializer();
        LoadData();
    }

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void DeInit()
    {
        // A save still waiting on its countdown is written now, so changes from the last second
        // are not lost on teardown.
        if (m_saveToDiskTriggered)
        {
            SaveData();
            m_saveToDiskTriggered = false;
        }

        base.DeInit();
    }

    #endregion MonoBehaviour Methods
    
    
    #region Public Methods

    /// <summary> Sets specified value into dictionary. If value with such key is already exists, overrides it. Late calls serialization process, with some delay. </summary>
    public void SetValue<T>(string key, T value)
    {
        m_persistentData[key] = value;
        StartSavingTimer();
    }

    /// <summary> Get value from dictionary. Throws an exception, if value with a given key does not exist. </summary>
    public T GetValue<T>(string key)
    {
        // A missing key throws KeyNotFoundException. A stored value of another type throws
        // InvalidCastException, since unboxing needs the exact type.
        return (T)m_persistentData[key];
    }


    /// <summary> Get value from dictionary. Returns <c>false</c>, if value with a given key does not exist. </summary>
    public bool TryGetValue<T>(string key, out T value)
    {
        object objectValue;
        if (m_persistentData.TryGetValue(key, out objectValue))
        {
            // The cast can throw even when the key exists, if the stored type differs from T.
            value = (T)objectValue;
            return true;
        }
        value = default(T);
        return false;
    }

    /// <summary> Returns value from dictionary, or <c>defaultValue</c> if value with a given key does not exist. </summary>
    public T GetValueWithDefault<T>(string key, T defaultValue)
    {
        T value;
        return TryGetValue(key, out value) ? value : defaultValue;
    }

    /// <summary> Checks if value with a given key exists. </summary>
    public bool ContainsKey(string key)
    {
        return m_persistentData.ContainsKey(key);
    }

    /// <summary> Removes all entries of persistent data. </summary>
    public void ClearAllValues()
    {
        // Clearing also schedules a save, so the file ends up empty.
        m_persistentData.Clear();
        StartSavingTimer();
    }

    #endregion Public Methods


    #region Private And Protected Methods

    /// <summary> Starts timer to save data, which is reset on data change event. </summary>
    private void StartSavingTimer()
    {
        // Every change restarts the 1 s countdown, and only one coroutine runs at a time. For
        // example, changes at 0, 0.5 and 0.9 s give one write at about 1.9 s.
        m_saveToDiskTimeRemaining = SaveToDiskDelay;
        if (!m_saveToDiskTriggered) //No coroutine found
        {
            m_saveToDiskTriggered = true;
            StartCoroutine(SaveToDiskAfterDelayCoroutine());
        }
    }

    /// <summary> Coroutine, which performs actual saving operations. </summary>
    private IEnumerator SaveToDiskAfterDelayCoroutine()
    {
        // The countdown uses frame time, so it only advances while frames run.
        while (m_saveToDiskTimeRemaining > 0)
        {
            m_saveToDiskTimeRemaining -= Time.deltaTime;
            yield return null;
        }
        SaveData();
        // Clearing the flag lets the next change start a new coroutine.
        m_saveToDiskTriggered = false;
    }

    #endregion Private And Protected Methods
}
