/*
 * Gives each subclass T one component instance that survives scene loads. Instance creates a
 * GameObject holding the component on first access, while TryInstance returns whatever is
 * registered without creating anything. Awake registers the first instance and calls Init, throws
 * for any second one, and OnDestroy calls DeInit.
 */
using UnityEngine;
using System;

public class SingletonGameObject<T> : MonoBehaviour where T : SingletonGameObject<T>
{
    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                var singletonGameObject = new GameObject("Singleton_" + typeof(T));
                DontDestroyOnLoad(singletonGameObject);
                s_instance = singletonGameObject.AddComponent<T>();
            }
            return s_instance;
        }
    }

    public static T TryInstance { get { return s_instance; } }
    private static T s_instance;  

    protected virtual void Awake()
    {
        if (s_instance != null && s_instance != this)
        {            
            throw new Exception("Instance of " + typeof(T) + " is already exists");
        }
                
        // When Instance builds the object, AddComponent runs Awake before s_instance is assigned,
        // so Init still runs here, once.
        if (s_instance != this)
        {            
            s_instance = this as T;

            DontDestroyOnLoad(s_instance);

            s_instance.Init();
        }
    }

    protected virtual void OnDestroy()
    {
        DeInit();
    }

    protected virtual void Init()
    {
    }

    public virtual void ReInit()
    {
        Init();
    }

    protected virtual void DeInit()
    {
    }
}
