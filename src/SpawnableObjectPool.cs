/*
 * Pools reusable objects on a GameObject of its own. Inactive objects wait in a FIFO queue under
 * the pool. GetObject hands one out active and unparented, creating one when the queue is empty,
 * and ReturnObject resets an object and queues it again. Each object gets Init once when created
 * and ReInit on every return. Init must run before GetObject, because it stores the factory
 * delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpawnableObjectPool : MonoBehaviour
{
    private Queue<IReusableSpawnableObject> m_objects = new Queue<IReusableSpawnableObject>();

    private Func<IReusableSpawnableObject> m_objectInstantiationDelegate;
    private Action<IReusableSpawnableObject> m_objectDestroyingDelegate;

    public static SpawnableObjectPool CreatePool(string name, int initialObjectsCount, Func<IReusableSpawnableObject> objectInstantiationDelegate, Action<IReusableSpawnableObject> objectDestroyingDelegate = null)
    {
        var spawnableObjectPool = new GameObject("SpawnableObjectPool_" + name);
        var spawnableObjectPoolComponent = spawnableObjectPool.AddComponent<SpawnableObjectPool>();
        spawnableObjectPoolComponent.Init(initialObjectsCount, objectInstantiationDelegate, objectDestroyingDelegate);

        return spawnableObjectPoolComponent;
    }

    public void Init(int initialObjectsCount, Func<IReusableSpawnableObject> objectInstantiationDelegate, Action<IReusableSpawnableObject> objectDestroyingDelegate = null)
    {
        // Stored before the prefill loop, which calls the factory through
        // InstantiateNewObjectAndAddToPool.
        m_objectInstantiationDelegate = objectInstantiationDelegate;

        for (int i = 0; i < initialObjectsCount; ++i)
        {
            InstantiateNewObjectAndAddToPool();
        }

        // Without a custom delegate, DeleteAllObjects destroys each object's GameObject.
        m_objectDestroyingDelegate = objectDestroyingDelegate ?? new Action<IReusableSpawnableObject>((IReusableSpawnableObject objectToDestroy) => { Destroy(objectToDestroy.gameObject); });
    }

    public IReusableSpawnableObject GetObject()
    {
        // The pool grows by one on demand, so it never runs dry. Objects created this way stay in
        // the pool once they are returned.
        if (m_objects.Count == 0)
        {
            InstantiateNewObjectAndAddToPool();
        }

        var returnedObject = m_objects.Dequeue();
        returnedObject.gameObject.SetActive(true);
        returnedObject.gameObject.transform.SetParent(null);

        return returnedObject;
    }

    public void ReturnObject(IReusableSpawnableObject returnedObject)
    {
        returnedObject.ReInit();
        returnedObject.gameObject.SetActive(false);
        returnedObject.gameObject.transform.SetParent(transform);

        m_objects.Enqueue(returnedObject);
    }

    /// <summary>
    /// Only queued objects are removed. Objects currently handed out are not held by the pool and
    /// stay alive, and returning one later queues it again.
    /// </summary>
    public void DeleteAllObjects()
    {
        foreach (var obj in m_objects)
        {
            m_objectDestroyingDelegate.SafeInvoke(obj);
        }
        m_objects.Clear();
    }

    private void InstantiateNewObjectAndAddToPool()
    {
        var newObject = m_objectInstantiationDelegate();
        newObject.Init();
        
        newObject.gameObject.transform.SetParent(transform);
        newObject.gameObject.SetActive(false);

        m_objects.Enqueue(newObject);
    }
}
