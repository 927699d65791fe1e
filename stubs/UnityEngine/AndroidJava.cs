// Stand-in for Unity's Android Java bridge (AndroidJavaClass, AndroidJavaObject): plain objects
// for the share intent. An intent keeps its action, type and extras; the activity's
// startActivity prints the chooser it gets and keeps it in LastStartedChooser.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary> The chooser last passed to the activity's startActivity (for tests). </summary>
        public static AndroidJavaObject LastStartedChooser;

        /// <summary> Thrown by the activity's startActivity while set, as by a device that refuses the intent (for tests). </summary>
        public static Exception StartActivityFailure;

        public AndroidJavaObject(string className)
        {
            ClassName = className;
            Extras = new Dictionary<string, object>();
        }

        public string ClassName { get; private set; }

        /// <summary> An intent's action. </summary>
        public string Action { get; private set; }

        /// <summary> An intent's MIME type. </summary>
        public string Type { get; private set; }

        /// <summary> An intent's extras by name (a chooser keeps its intent and title here). </summary>
        public Dictionary<string, object> Extras { get; private set; }

        /// <summary> A uri's text. </summary>
        public string Uri { get; internal set; }

        public T Call<T>(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "setAction":
                    Action = (string)args[0];
                    return (T)(object)this;
                case "setType":
                    Type = (string)args[0];
                    return (T)(object)this;
                case "putExtra":
                    Extras[(string)args[0]] = args[1];
                    return (T)(object)this;
                default:
                    throw new Exception("AndroidJavaObject " + ClassName + ": no method " + methodName);
            }
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "startActivity")
            {
                if (StartActivityFailure != null)
                {
                    throw StartActivityFailure;
                }
                AndroidJavaObject chooser = (AndroidJavaObject)args[0];
                LastStartedChooser = chooser;
                Debug.Log("startActivity: " + chooser.Describe());
                return;
            }
            throw new Exception("AndroidJavaObject " + ClassName + ": no method " + methodName);
        }

        /// <summary> Forgets the last started chooser and the failure (for tests). </summary>
        public static void Reset()
        {
            LastStartedChooser = null;
            StartActivityFailure = null;
        }

        private string Describe()
        {
            if (Uri != null)
            {
                return Uri;
            }
            StringBuilder text = new StringBuilder();
            text.Append("intent action=").Append(Action);
            if (Type != null)
            {
                text.Append(" type=").Append(Type);
            }
            foreach (KeyValuePair<string, object> extra in Extras)
            {
                text.Append(" ").Append(extra.Key).Append("=");
                AndroidJavaObject javaObject = extra.Value as AndroidJavaObject;
                if (javaObject != null)
                {
                    text.Append("[").Append(javaObject.Describe()).Append("]");
                }
                else
                {
                    text.Append("\"").Append(Convert.ToString(extra.Value).Replace("\n", "\\n").Replace("\r", "\\r")).Append("\"");
                }
            }
            return text.ToString();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            if (ClassName == "android.content.Intent")
            {
                switch (fieldName)
                {
                    case "ACTION_SEND":
                        return (T)(object)"android.intent.action.SEND";
                    case "EXTRA_STREAM":
                        return (T)(object)"android.intent.extra.STREAM";
                    case "EXTRA_TEXT":
                        return (T)(object)"android.intent.extra.TEXT";
                }
            }
            else if (ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
            {
                return (T)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            }
            throw new Exception("AndroidJavaClass " + ClassName + ": no static field " + fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (ClassName == "android.net.Uri" && methodName == "parse")
            {
                AndroidJavaObject uri = new AndroidJavaObject("android.net.Uri");
                uri.Uri = (string)args[0];
                return (T)(object)uri;
            }
            if (ClassName == "android.content.Intent" && methodName == "createChooser")
            {
                // A chooser is an intent of its own that carries the target intent and the title.
                AndroidJavaObject chooser = new AndroidJavaObject("android.content.Intent");
                chooser.Call<AndroidJavaObject>("setAction", "android.intent.action.CHOOSER");
                chooser.Call<AndroidJavaObject>("putExtra", "android.intent.extra.INTENT", args[0]);
                chooser.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TITLE", args[1]);
                return (T)(object)chooser;
            }
            throw new Exception("AndroidJavaClass " + ClassName + ": no static method " + methodName);
        }
    }
}
