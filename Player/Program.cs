// The console host: plays Unity's part. It loads the start, runs frames, passes taps, clicks and
// typed text in, and prints what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the loaded game from commands read one per line on standard input, turning each command
/// into Engine calls or into reflection on scene objects.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        // Options come in name/value pairs, so a trailing name without a value is ignored; for
        // example "--seed 7 --data out" seeds with 7 and keeps data under out.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data")
            {
                Application.persistentDataPath = args[i + 1];
            }
            else if (args[i] == "--seed")
            {
                UnityEngine.Random.InitState(int.Parse(args[i + 1]));
            }
        }

        GameStart.Load();
        Engine.RunFrame();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without being echoed.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                Run(line);
            }
            catch (Exception exception)
            {
                // Click calls game methods through MethodInfo.Invoke, which wraps their exceptions
                // in TargetInvocationException, so unwrapping shows the game's own exception type
                // and message.
                Exception inner = exception is TargetInvocationException ? exception.InnerException : exception;
                Console.WriteLine("! " + inner.GetType().Name + ": " + inner.Message);
            }
        }
        Engine.Quit();
        return 0;
    }

    private static void Run(string line)
    {
        // The line is split into at most three words, so the last keeps its inner spaces: "type X
        // hello world" gives parts[2] = "hello world". A command missing its second word throws
        // IndexOutOfRangeException, which Main prints.
        string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "tap":
                Engine.Tap();
                Engine.RunFrame();
                break;
            case "wait":
                // Invariant culture makes "0.5" parse as half a second whatever the machine's
                // locale.
                Engine.RunSeconds(float.Parse(parts[1], CultureInfo.InvariantCulture));
                break;
            case "click":
                Click(parts[1], parts.Length > 2 ? parts[2] : null);
                Engine.RunFrame();
                break;
            case "type":
                // Sets the text directly and runs no frame; the path must be an active object's
                // full path as Show prints it.
                FindObject(parts[1]).GetComponent<InputField>().text = parts.Length > 2 ? parts[2] : string.Empty;
                break;
            case "key":
                // The name must match a KeyCode member exactly, case included.
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1]));
                Engine.RunFrame();
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("Commands: tap | key NAME | click Type[#N].Method [arg] | type PATH TEXT | wait SECONDS | show");
                break;
        }
    }

    /// <summary> Calls a public method on an active component, as a UI button's onClick does. </summary>
    private static void Click(string target, string argument)
    {
        // The method name follows the last dot, and an optional #N picks the Nth match, so
        // "UIManager#2.OnPlay" gives type UIManager, index 2 and method OnPlay. A target with no
        // dot makes Substring throw.
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot);
        string methodName = target.Substring(dot + 1);
        int index = 1;
        int hash = typeName.IndexOf('#');
        if (hash >= 0)
        {
            index = int.Parse(typeName.Substring(hash + 1));
            typeName = typeName.Substring(0, hash);
        }
        // Matches the short class name across active objects in path order, so #N counts in the
        // same order Show lists them; with fewer than N matches the result is null.
        MonoBehaviour component = ActiveObjects().SelectMany(go => go.GetComponents<MonoBehaviour>()).Where(c => c.GetType().Name == typeName).ElementAtOrDefault(index - 1);
        // Looked up by the given name, so a type inside a namespace is found here only when its
        // full name is given.
        Type singleton = typeof(GameStart).Assembly.GetType(typeName);
        // The Instance fallback applies only when no #N was given, and FlattenHierarchy lets the
        // property come from a base class.
        if (component == null && hash < 0 && singleton != null && singleton.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy) != null)
        {
            // A manager made on demand, as the game's own code reaches it.
            component = (MonoBehaviour)singleton.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }
        if (component == null)
        {
            throw new ArgumentException("no active " + typeName + (hash >= 0 ? " #" + index : string.Empty));
        }
        // Takes the first public instance method with that name, and an unknown name throws
        // InvalidOperationException from First.
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).First(m => m.Name == methodName);
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        if (parameters.Length > 0)
        {
            Type type = parameters[0].ParameterType;
            // A string parameter gets the text as typed, and any other type is converted with
            // invariant culture, so "1.5" becomes 1.5f.
            values[0] = type == typeof(string) ? argument : Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
        }
        method.Invoke(component, values);
    }

    private static IEnumerable<GameObject> ActiveObjects()
    {
        // Ordinal order by path keeps #N numbering and Show's listing independent of creation
        // order and locale.
        return Engine.SceneObjects.Where(go => go.activeInHierarchy).OrderBy(Path, StringComparer.Ordinal);
    }

    private static GameObject FindObject(string path)
    {
        GameObject go = Engine.SceneObjects.FirstOrDefault(o => o.activeInHierarchy && Path(o) == path);
        if (go == null)
        {
            throw new ArgumentException("no active object " + path);
        }
        return go;
    }

    private static string Path(GameObject go)
    {
        return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
    }

    private static bool IsUserInterface(GameObject go)
    {
        // An object counts as interface when its root is named Canvas or carries one of the three
        // UI components below.
        GameObject root = go;
        while (root.transform.parent != null)
        {
            root = root.transform.parent.gameObject;
        }
        return root.name == "Canvas" || root.GetComponent<UIMessage>() != null || root.GetComponent<UILoadingSpinBar>() != null || root.GetComponent<UILockScreen>() != null;
    }

    private static void Show()
    {
        GameplayManager gameplay = GameplayManager.Instance;
        Console.WriteLine("state {0}, mode {1}, paused {2}, time scale {3}", MainManager.Instance.GameState, gameplay.CurrentGameMode, gameplay.IsPaused, Time.timeScale);
        Console.WriteLine("score {0}, best {1}, hard best {2}, money {3}, level {4}, skin {5}", gameplay.CurrentScore, gameplay.EndlessModeHighScore, gameplay.HardModeHighScore, gameplay.CurrentMoney, gameplay.EndlessModeLevel, gameplay.CurrentSkinId);
        Console.WriteLine("ui:");
        // For each object, the slider value, image fill and any non-empty text are printed in that
        // order; line breaks become " | " so each object stays on one line, and fully transparent
        // text is marked faded.
        foreach (GameObject go in ActiveObjects().Where(IsUserInterface))
        {
            Text text = go.GetComponent<Text>();
            Slider slider = go.GetComponent<Slider>();
            Image image = go.GetComponent<Image>();
            Console.WriteLine("  " + Path(go)
                + (slider != null ? string.Format(CultureInfo.InvariantCulture, " (value {0:F2})", slider.value) : string.Empty)
                + (image != null ? string.Format(CultureInfo.InvariantCulture, " (fill {0:F2})", image.fillAmount) : string.Empty)
                + (text != null && text.text.Length > 0 ? ": \"" + text.text.Replace("\n", " | ") + "\"" + (text.color.a == 0 ? " (faded)" : string.Empty) : string.Empty));
        }
        // The floor material sits in a private field, so it is read by reflection, and if that
        // field is renamed, show ends with a printed NullReferenceException.
        Material floor = (Material)typeof(SceneManager).GetField("m_floorMaterial", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SceneManager.Instance);
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "floor colour ({0:F2}, {1:F2}, {2:F2}), camera at ({3:F2}, {4:F2}, {5:F2})", floor.color.r, floor.color.g, floor.color.b, Camera.main.transform.position.x, Camera.main.transform.position.y, Camera.main.transform.position.z));
        if (gameplay.Column != null)
        {
            Console.WriteLine("column, bottom to top:");
            // Segments are sorted by world height, so the column prints bottom first whatever
            // their order among the children.
            foreach (ColumnSegment segment in gameplay.Column.GetComponentsInChildren<ColumnSegment>().OrderBy(s => s.transform.position.y))
            {
                Console.WriteLine("  " + Describe(segment.Entity) + string.Format(CultureInfo.InvariantCulture, " height {0:F2} at {1:F2}", segment.Size, segment.transform.position.y));
            }
        }
        Console.WriteLine("current ring: " + Describe(gameplay.CurrentRing));
        Console.WriteLine("next ring: " + Describe(gameplay.NextRing));
        Console.WriteLine("wasted rings: " + gameplay.CurrentWastedRings.Count);
    }

    private static string Describe(Ring ring)
    {
        return ring == null ? "none" : Describe(ring.Entity) + string.Format(CultureInfo.InvariantCulture, " size {0:F2} at {1:F2}", ring.Size, ring.transform.position.y);
    }

    private static string Describe(Entity entity)
    {
        return entity == null ? "none" : entity.Type + " " + entity.Material.name;
    }
}
