/*
 * Runs a callback after a delay using coroutines. The instance methods start the coroutine on this
 * singleton, in scaled or real time, and return the Coroutine so a caller can stop it. The static
 * variant creates its own persistent GameObject carrying an EmptyComponent, so the wait continues
 * across scene loads. It tracks that object in a static dictionary by id and destroys it after the
 * callback runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineRunner : SingletonGameObject<CoroutineRunner>
{

    /// <summary>
    /// Next id to hand out. Each executor gets the value current at its call, and the counter is
    /// raised only after the coroutine has been started with that id.
    /// </summary>
    private static uint m_executeAfterDelayDontDestroyOnLoadActionsCounter = 0;
    private static Dictionary<uint, GameObject> m_executeAfterDelayDontDestroyOnLoadObjects = new Dictionary<uint, GameObject>();

    protected override void Init()
    {
        base.Init();
    }

    protected override void DeInit()
    {
        base.DeInit();
    }

    /// <summary>
    /// This will create new GameObject, allocate MonoBehaviour to it and run the required coroutine.
    /// The GameObject will be destroyed after Action callback invoke.
    /// </summary>
    /// <param name="callback">Callback after delay</param>
    /// <param name="delay">Delay value</param>
    public static void ExecuteAfterDelayDontDestroyOnLoad(Action callback, float delay)
    {
        GameObject executor = new GameObject("CoroutineRunner_DontDestroyOnLoad_Executor");
        DontDestroyOnLoad(executor);
        // Registered before the coroutine starts, so the lookup by id after the wait finds the
        // object.
        m_executeAfterDelayDontDestroyOnLoadObjects.Add(m_executeAfterDelayDontDestroyOnLoadActionsCounter, executor);
        MonoBehaviour monoBehaviour = executor.AddComponent<EmptyComponent>();
        monoBehaviour.StartCoroutine(ExecuteAfterDelayDontDestroyOnLoadCoroutine(callback, delay, m_executeAfterDelayDontDestroyOnLoadActionsCounter));
        m_executeAfterDelayDontDestroyOnLoadActionsCounter++;
    }

    public Coroutine ExecuteAfterDelay(Action callback, float delay)
    {
        return StartCoroutine(ExecuteAfterDelayCoroutine(callback, delay));
    }

    public Coroutine ExecuteAfterDelayRealtime(Action callback, float delay)
    {
        return StartCoroutine(ExecuteAfterDelayRealtimeCoroutine(callback, delay));
    }

    private IEnumerator ExecuteAfterDelayCoroutine(Action callback, float delay)
    {
        // WaitForSeconds follows Time.timeScale, so a time scale of 0 holds the callback back. The
        // realtime variant below ignores the time scale.
        yield return new WaitForSeconds(delay);

        callback.Invoke();
    }

    private IEnumerator ExecuteAfterDelayRealtimeCoroutine(Action callback, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        callback.Invoke();
    }
    private static IEnumerator ExecuteAfterDelayDontDestroyOnLoadCoroutine(Action callback, float delay, uint executorId)
    {
        yield return new WaitForSeconds(delay);

        callback.Invoke();
        // The callback runs first; the executor and its dictionary entry are removed only
        // afterwards.
        GameObject executor = m_executeAfterDelayDontDestroyOnLoadObjects[executorId];
        Destroy(executor);
        m_executeAfterDelayDontDestroyOnLoadObjects.Remove(executorId);
    }
}
