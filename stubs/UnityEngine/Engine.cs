// Stand-in for the Unity engine's player loop: the scene's objects, the frame order, input
// injection, prefab assets and a fresh start. The console host and the tests drive it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<int, Action>> s_scheduled = new List<KeyValuePair<int, Action>>();
        internal static readonly Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        private static double s_fixedTimeAccumulator;

        /// <summary> Exceptions thrown by engine callbacks; Unity logs them and goes on, and so does this. </summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary> Every GameObject in the scene, in creation order. </summary>
        public static IList<GameObject> SceneObjects { get { return s_objects.AsReadOnly(); } }

        /// <summary> One frame of 1/60 s: Start, Update, coroutines, LateUpdate, fixed steps, scheduled actions, destroys. </summary>
        public static void RunFrame()
        {
            Time.BeginFrame();
            Input.BeginFrame();

            MonoBehaviour[] behaviours = s_behaviours.ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.m_destroyed && !behaviour.m_started && behaviour.m_awoken && behaviour.isActiveAndEnabled)
                {
                    behaviour.m_started = true;
                    Invoke(behaviour, "Start", null);
                }
            }
            CallAll(behaviours, "Update");
            RunCoroutines(behaviours, false);
            CallAll(behaviours, "LateUpdate");

            // Unity runs its fixed steps and physics before Update in each frame. Here they come
            // after LateUpdate, so a FixedUpdate sees that frame's Update already done.
            s_fixedTimeAccumulator += Time.deltaTime;
            while (Time.fixedDeltaTime > 0 && s_fixedTimeAccumulator >= Time.fixedDeltaTime - 1e-7)
            {
                s_fixedTimeAccumulator -= Time.fixedDeltaTime;
                Time.s_inFixedStep = true;
                CallAll(s_behaviours.ToArray(), "FixedUpdate");
                Rigidbody.Simulate(Time.fixedDeltaTime);
                RunCoroutines(s_behaviours.ToArray(), true);
                Time.s_inFixedStep = false;
            }

            foreach (KeyValuePair<int, Action> scheduled in s_scheduled.FindAll(s => s.Key <= Time.frameCount))
            {
                s_scheduled.Remove(scheduled);
                try
                {
                    scheduled.Value();
                }
                catch (Exception exception)
                {
                    Report(exception);
                }
            }

            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary> Runs frames for the given unscaled seconds. </summary>
        public static void RunSeconds(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60);
            for (int i = 0; i < frames; i++)
            {
                RunFrame();
            }
        }

        /// <summary> A touch that begins in the next frame, as a tap on the screen. </summary>
        public static void Tap()
        {
            Input.s_pendingTouches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(540, 960) });
        }

        /// <summary> A key pressed in the next frame. </summary>
        public static void PressKey(KeyCode key)
        {
            Input.s_pendingKeys.Add(key);
        }

        /// <summary> Runs the action at the end of the frame that many frames later. </summary>
        public static void Schedule(Action action, int framesLater)
        {
            s_scheduled.Add(new KeyValuePair<int, Action>(Time.frameCount + Math.Max(1, framesLater), action));
        }

        /// <summary> Makes an object tree an asset (a prefab): out of the scene, with no lifecycle calls; clones are active as it is. </summary>
        public static void MakePrefab(GameObject root, bool active = true)
        {
            foreach (GameObject go in Subtree(root))
            {
                go.m_isAsset = true;
                go.m_inScene = false;
                s_objects.Remove(go);
                foreach (Component component in go.m_components)
                {
                    if (component is MonoBehaviour)
                    {
                        s_behaviours.Remove((MonoBehaviour)component);
                    }
                }
            }
            root.m_activeSelf = active;
        }

        /// <summary> Registers an asset that Resources.Load finds under the path. </summary>
        public static void RegisterResource(string path, Object asset)
        {
            s_resources[path] = asset;
        }

        /// <summary> Destroys every scene object at once, with no callbacks, and resets time, input and resources: a fresh start. </summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component component in go.m_components)
                {
                    component.m_destroyed = true;
                }
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_pendingDestroy.Clear();
            s_scheduled.Clear();
            s_resources.Clear();
            Exceptions.Clear();
            s_fixedTimeAccumulator = 0;
            Time.Reset();
            Input.Reset();
            AudioListener.volume = 1;
        }

        /// <summary> Ends the game as Unity does on quit: OnDisable for every enabled behaviour, then OnDestroy for every awoken one, then a fresh start. </summary>
        public static void Quit()
        {
            // Unity sends OnApplicationQuit before these calls, but this stub sends no such
            // message.
            MonoBehaviour[] behaviours = s_behaviours.ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.m_destroyed && behaviour.m_awoken && behaviour.isActiveAndEnabled)
                {
                    Invoke(behaviour, "OnDisable", null);
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.StopAllCoroutines();
                if (!behaviour.m_destroyed && behaviour.m_awoken)
                {
                    Invoke(behaviour, "OnDestroy", null);
                }
            }
            Reset();
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!s_pendingDestroy.Contains(obj))
            {
                s_pendingDestroy.Add(obj);
            }
        }

        internal static void Report(Exception exception)
        {
            if (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            Exceptions.Add(exception);
            Debug.LogError(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.m_children.ToArray())
            {
                foreach (GameObject go in Subtree(child.gameObject))
                {
                    yield return go;
                }
            }
        }

        /// <summary> Awake (once) and OnEnable for a behaviour whose object is active in the hierarchy. </summary>
        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.m_awoken)
            {
                behaviour.m_awoken = true;
                Invoke(behaviour, "Awake", null);
            }
            if (behaviour.m_enabled && !behaviour.m_destroyed && behaviour.gameObject.activeInHierarchy)
            {
                Invoke(behaviour, "OnEnable", null);
            }
        }

        /// <summary> Fires OnEnable or OnDisable down the tree when the object's activity in the hierarchy changed. </summary>
        internal static void PropagateActivation(GameObject root, bool wasActive)
        {
            bool isActive = root.activeInHierarchy;
            if (wasActive == isActive)
            {
                return;
            }
            Propagate(root, isActive, true);
        }

        private static void Propagate(GameObject go, bool isActive, bool isRoot)
        {
            if ((!isRoot && !go.m_activeSelf) || go.m_destroyed)
            {
                return;
            }
            foreach (Component component in go.m_components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour == null || behaviour.m_destroyed)
                {
                    continue;
                }
                if (isActive)
                {
                    if (go.activeInHierarchy)
                    {
                        Wake(behaviour);
                    }
                }
                else
                {
                    behaviour.StopAllCoroutines();
                    if (behaviour.m_awoken && behaviour.m_enabled)
                    {
                        Invoke(behaviour, "OnDisable", null);
                    }
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                Propagate(child.gameObject, isActive, false);
            }
        }

        private static void CallAll(MonoBehaviour[] behaviours, string method)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.m_destroyed && behaviour.m_started && behaviour.isActiveAndEnabled)
                {
                    Invoke(behaviour, method, null);
                }
            }
        }

        private static void RunCoroutines(MonoBehaviour[] behaviours, bool fixedStep)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.m_destroyed || behaviour.m_coroutines.Count == 0 || !behaviour.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Coroutine coroutine in behaviour.m_coroutines.ToArray())
                {
                    if (coroutine.IsReady(fixedStep) && !behaviour.m_destroyed)
                    {
                        coroutine.Step();
                    }
                }
            }
        }

        private static void ProcessDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object obj = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                if (obj.m_destroyed)
                {
                    continue;
                }
                if (obj is GameObject)
                {
                    DestroyGameObject((GameObject)obj);
                }
                else if (obj is Component)
                {
                    DestroyComponent((Component)obj);
                }
                else
                {
                    obj.m_destroyed = true;
                }
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            var tree = new List<GameObject>(Subtree(root));
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.m_components.ToArray())
                {
                    DestroyComponent(component);
                }
            }
            foreach (GameObject go in tree)
            {
                go.m_destroyed = true;
                s_objects.Remove(go);
            }
            if (root.transform.m_parent != null)
            {
                root.transform.m_parent.m_children.Remove(root.transform);
                root.transform.m_parent = null;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component.m_destroyed)
            {
                return;
            }
            var behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                if (behaviour.m_awoken && behaviour.isActiveAndEnabled)
                {
                    Invoke(behaviour, "OnDisable", null);
                }
                behaviour.StopAllCoroutines();
                if (behaviour.m_awoken)
                {
                    Invoke(behaviour, "OnDestroy", null);
                }
                s_behaviours.Remove(behaviour);
            }
            component.m_destroyed = true;
        }

        /// <summary> Calls a message method (public or not, declared here or in a base class) if the behaviour has one. </summary>
        internal static void Invoke(MonoBehaviour behaviour, string methodName, object argument)
        {
            Type type = behaviour.GetType();
            string key = type.FullName + "." + methodName + (argument == null ? "()" : "(1)");
            MethodInfo method;
            if (!s_methods.TryGetValue(key, out method))
            {
                method = FindMethod(type, methodName, argument != null);
                s_methods[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                // Unity runs a Start or other message that returns IEnumerator as a coroutine.
                // Here the returned value is dropped, so none of such a method's body runs.
                method.Invoke(behaviour, argument == null ? null : new[] { argument });
            }
            catch (Exception exception)
            {
                Report(exception);
            }
        }

        private static MethodInfo FindMethod(Type type, string methodName, bool withArgument)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == methodName && method.GetParameters().Length == (withArgument ? 1 : 0))
                    {
                        return method;
                    }
                }
            }
            return null;
        }
    }
}
