// Stand-in for the Unity engine's runtime services: Time (simulated, never the wall clock), Input
// (what the host injects), Application, Debug, Resources, WWW, LayerMask and the attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped in this stub, unlike Unity, which keeps it in the attribute's
        /// tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type type)
        {
            m_Type0 = type;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame advances by this fixed step, unlike Unity, which measures each frame's real
        /// length. For example, at timeScale 0.5, time grows by about 0.00833 each frame while
        /// unscaledTime grows by about 0.01667.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        internal static double s_time;
        internal static double s_unscaledTime;
        internal static bool s_inFixedStep;
        private static float s_timeScale = 1f;

        public static int frameCount { get; private set; }
        public static float time { get { return (float)s_time; } }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        public static float unscaledDeltaTime { get { return FrameTime; } }
        public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : FrameTime * s_timeScale; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = value; } }

        internal static void BeginFrame()
        {
            frameCount++;
            s_time += FrameTime * s_timeScale;
            s_unscaledTime += FrameTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            s_time = 0;
            s_unscaledTime = 0;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_inFixedStep = false;
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum KeyCode
    {
        P = 112
    }

    public static class Input
    {
        internal static readonly List<Touch> s_pendingTouches = new List<Touch>();
        internal static readonly List<KeyCode> s_pendingKeys = new List<KeyCode>();
        private static Touch[] s_touches = new Touch[0];
        private static readonly List<KeyCode> s_keys = new List<KeyCode>();

        public static int touchCount { get { return s_touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        /// <summary>
        /// These fixed values mean no mouse is ever seen in this stub, unlike Unity, which reports
        /// the real pointer and buttons.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        internal static void BeginFrame()
        {
            s_touches = s_pendingTouches.ToArray();
            s_pendingTouches.Clear();
            s_keys.Clear();
            s_keys.AddRange(s_pendingKeys);
            s_pendingKeys.Clear();
        }

        internal static void EndFrame()
        {
            s_touches = new Touch[0];
            s_keys.Clear();
        }

        internal static void Reset()
        {
            s_pendingTouches.Clear();
            s_pendingKeys.Clear();
            EndFrame();
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        Russian = 30
    }

    public static class Application
    {
        private static string s_persistentDataPath;

        /// <summary> The save folder: the host's --data option, a test's temp folder, or a folder beside the program. </summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    s_persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                }
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            set { s_persistentDataPath = value; }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        /// <summary>
        /// Settable in this stub, unlike Unity, where platform and systemLanguage are read-only.
        /// targetFrameRate is only stored: Time still steps 1/60 of a second per frame.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string identifier { get { return "com.example.ringsgame"; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; }

        /// <summary> Every address opened, in order; the stand-in only logs them. </summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>
        /// Only records and logs the address, unlike Unity, which opens it in the default
        /// application.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        /// <summary> Errors logged since the last clear, for the tests. </summary>
        public static readonly List<string> Errors = new List<string>();
        public static bool Quiet { get; set; }

        public static void Log(object message)
        {
            if (!Quiet)
            {
                Console.WriteLine(message);
            }
        }

        public static void LogError(object message)
        {
            Errors.Add(message == null ? "null" : message.ToString());
            if (!Quiet)
            {
                Console.Error.WriteLine("Error: " + message);
            }
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (!Engine.s_resources.TryGetValue(path, out asset))
            {
                return null;
            }
            if (asset is GameObject && typeof(Component).IsAssignableFrom(typeof(T)))
            {
                return ((GameObject)asset).GetComponent<T>();
            }
            return asset as T;
        }

        /// <summary>
        /// Empty and void in this stub, unlike Unity, which unloads assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    /// <summary> Reads a local file at once. </summary>
    public class WWW
    {
        /// <summary>
        /// Reads the file synchronously and gives empty bytes on any failure, unlike Unity's WWW,
        /// which loads asynchronously, also fetches over HTTP and reports failures through its
        /// error property.
        /// </summary>
        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                bytes = new byte[0];
            }
        }

        public bool isDone { get { return true; } }
        public byte[] bytes { get; private set; }
    }

    public static class LayerMask
    {
        private static readonly List<string> s_layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Ring", "FallingRing", "ShattersLimiter" };

        public static int NameToLayer(string layerName)
        {
            return s_layers.IndexOf(layerName);
        }
    }
}
