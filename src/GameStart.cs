/*
 * Builds the game's starting objects in code and fills their fields from one JSON file. Load
 * registers the message, lock screen and spinner prefabs, then builds the camera rig, then creates
 * and fills every manager while it is inactive, and only then switches them on in list order. Fill
 * applies the JSON values stored under a key. FillFields then walks the serialized fields, and
 * CreateValue gives each empty one a placeholder, recursing through nested values and lists.
 * Components in s_shared are handed to any field of their type in place of new placeholders, and
 * s_scene can only be read inside Load's using block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates what the game's scene held, fills it from StreamingAssets/Scene.json and wakes it in an
/// order that lets each singleton find its values. Views, prefabs and art are blank placeholders:
/// a child object named after the field, carrying the component that the field's type asks for.
/// </summary>
public static class GameStart
{
    /// <summary>
    /// The file is read from Application.streamingAssetsPath, and its top-level keys are paths,
    /// such as a manager's type name or a prefab path.
    /// </summary>
    private const string kSceneFileName = "Scene.json";

    /// <summary> Serialized fields that hold prefab assets besides the ...Prefab and ...Prototype ones. </summary>
    private static readonly string[] s_prefabFields = { "ShatteredColumnSegments", "ComboRingGlowEffect", "ComboRingExplosionEffect", "Message" };

    /// <summary>
    /// Each type gets its own message prefab, registered at Prefabs/UI/ followed by the enum name,
    /// and only the reward message uses its subclass.
    /// </summary>
    private static readonly UIMessageType[] s_messageTypes = { UIMessageType.PurchaseFailedMessage, UIMessageType.RestoringPurchasesFailedMessage, UIMessageType.AdIsNotAvailableMessage, UIMessageType.RewardAfterVideoWatchedMessage };

    /// <summary>
    /// Its JsonDocument is disposed when Load's using block ends, so reading this element after
    /// that throws ObjectDisposedException.
    /// </summary>
    private static JsonElement s_scene;
    /// <summary>
    /// The camera rig's components are added here before any manager is filled, so every matching
    /// field receives them.
    /// </summary>
    private static List<Component> s_shared;

    public static void Load()
    {
        using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, kSceneFileName))))
        {
            s_scene = document.RootElement;
            s_shared = new List<Component>();

            foreach (UIMessageType type in s_messageTypes)
            {
                Type messageClass = type == UIMessageType.RewardAfterVideoWatchedMessage ? typeof(UIRewardAfterVideoWatchedMessage) : typeof(UIMessage);
                Component message = CreatePrefab("Prefabs/UI/" + type, type.ToString(), messageClass);
                // This is written after CreatePrefab, so it overrides any m_type from the scene
                // file; JsonUtility stores enums as integers, hence the cast.
                JsonUtility.FromJsonOverwrite("{\"m_type\":" + (int)type + "}", message);
                Engine.RegisterResource("Prefabs/UI/" + type, message.gameObject);
            }
            Engine.RegisterResource("Prefabs/UI/LockScreen", CreatePrefab("Prefabs/UI/LockScreen", "LockScreen", typeof(UILockScreen)).gameObject);
            Engine.RegisterResource("Prefabs/UI/LoadingSpinBar", CreatePrefab("Prefabs/UI/LoadingSpinBar", "LoadingSpinBar", typeof(UILoadingSpinBar)).gameObject);

            // The shake moves the camera's local position under the rig that the movement moves.
            GameObject rig = CreateInactive("Camera Rig", null, typeof(LerpMovementCameraBehaviour));
            // The camera's own flag is on, but it stays inactive in the hierarchy until the rig is
            // switched on with the managers, and the MainCamera tag is what Camera.main looks for.
            GameObject camera = CreateInactive("Main Camera", rig.transform, typeof(Camera), typeof(CameraShakeBehaviour));
            camera.SetActive(true);
            camera.tag = "MainCamera";
            // From here on, any field typed as one of these camera components gets these objects,
            // although their Transforms are never handed out.
            s_shared.AddRange(rig.GetComponents<Component>());
            s_shared.AddRange(camera.GetComponents<Component>());

            var canvas = new GameObject("Canvas", typeof(RectTransform));
            // Every object in this list is created and filled before any is activated, so
            // references are in place before anything wakes. A "$active": true in a manager's
            // values would switch it on early, and a false one is overridden by the loop below.
            var objects = new List<GameObject>
            {
                CreateObject(typeof(SettingsManager), null),
                CreateObject(typeof(AudioManager), null),
                CreateObject(typeof(GameplayManager), null),
                rig,
                CreateObject(typeof(SceneManager), null),
                CreateObject(typeof(CrossPromoManager), null),
                CreateObject(typeof(UIManager), canvas.transform),
                CreateObject(typeof(HeaderPanel), canvas.transform),
                CreateObject(typeof(TutorialManager), canvas.transform),
                CreateObject(typeof(DebugMenu), canvas.transform),
                CreateObject(typeof(FPSCounter), canvas.transform)
            };
            foreach (GameObject go in objects)
            {
                go.SetActive(true);
            }
        }
    }

    private static GameObject CreateInactive(string name, Transform parent, params Type[] components)
    {
        // A RectTransform has to replace the Transform when the object is constructed, so it is
        // passed to the constructor, and every Transform type is skipped when components are
        // added.
        var go = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // The object is made inactive before components are added, so none of them wakes before
        // its fields are filled.
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        foreach (Type type in components)
        {
            if (!typeof(Transform).IsAssignableFrom(type))
            {
                go.AddComponent(type);
            }
        }
        return go;
    }

    private static GameObject CreateObject(Type type, Transform parent)
    {
        // The type name serves both as the object's name and as its key in the scene file, for
        // example the values under "GameplayManager".
        GameObject go = CreateInactive(type.Name, parent, type);
        Fill(go.GetComponent(type), type.Name);
        return go;
    }

    private static Component CreatePrefab(string path, string name, Type type)
    {
        GameObject go = CreateInactive(name, null, type);
        Component component = go.GetComponent(type);
        Fill(component, path);
        Engine.MakePrefab(go);
        return component;
    }

    /// <summary> Applies the scene values of the path, then gives every empty serialized field a placeholder. </summary>
    private static void Fill(Component component, string path)
    {
        JsonElement values;
        if (s_scene.TryGetProperty(path, out values))
        {
            var fields = new Dictionary<string, object>();
            foreach (JsonProperty property in values.EnumerateObject())
            {
                // "$position" is a local x, y, z array and "$active" sets the object's own flag,
                // while other keys starting with $ are skipped here.
                if (property.Name == "$position")
                {
                    component.transform.localPosition = new Vector3(property.Value[0].GetSingle(), property.Value[1].GetSingle(), property.Value[2].GetSingle());
                }
                else if (property.Name == "$active")
                {
                    component.gameObject.SetActive(property.Value.GetBoolean());
                }
                else if (!property.Name.StartsWith("$"))
                {
                    fields[property.Name] = property.Value;
                }
            }
            // The remaining keys are put back into one JSON object, so
            // {"m_speed":2.5,"$active":true} applies only m_speed, and fields absent from the file
            // keep their values. Because they are applied first, FillFields later finds them set
            // and leaves them alone.
            JsonUtility.FromJsonOverwrite(JsonSerializer.Serialize(fields), component);
        }
        if (component is RingShattersHolder)
        {
            for (int i = 0; i < 3; i++)
            {
                // The holder gets three active children, Shatter0 to Shatter2, each with a
                // Rigidbody and a MeshRenderer.
                CreateInactive("Shatter" + i, component.transform, typeof(Rigidbody), typeof(MeshRenderer)).SetActive(true);
            }
        }
        FillFields(component, component.transform, path, path);
    }

    private static void FillFields(object target, Transform owner, string path, string namePrefix)
    {
        foreach (FieldInfo field in SerializedFields(target.GetType()))
        {
            object value = field.GetValue(target);
            // Paths use / after a component and . inside plain values, so field g of a value in
            // field f of GameplayManager has the path GameplayManager/f.g and the name f.g. These
            // paths must match the scene file's keys.
            string fieldPath = path + (target is Component ? "/" : ".") + field.Name;
            string name = namePrefix == path ? field.Name : namePrefix + "." + field.Name;
            Type type = field.FieldType;
            // Only generic lists take this branch, and a missing list is created here and set back
            // on the target at the end.
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                var list = (IList)(value ?? Activator.CreateInstance(type));
                Type elementType = type.GetGenericArguments()[0];
                JsonElement meta;
                // Metadata under the list's path is used only for an empty list of Unity objects.
                // $type names a concrete element class, and $on lists private fields whose objects
                // each get one element added. Without $on, $count empty slots are added for the
                // loop below to fill.
                if (list.Count == 0 && IsReference(elementType) && s_scene.TryGetProperty(fieldPath, out meta))
                {
                    JsonElement concreteType;
                    if (meta.TryGetProperty("$type", out concreteType))
                    {
                        elementType = typeof(GameStart).Assembly.GetType(concreteType.GetString());
                    }
                    JsonElement owners;
                    if (meta.TryGetProperty("$on", out owners))
                    {
                        // Each element sits on the object of a field filled before this one.
                        foreach (JsonElement ownerField in owners.EnumerateArray())
                        {
                            list.Add(((Component)target.GetType().GetField(ownerField.GetString(), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target)).gameObject.AddComponent(elementType));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < meta.GetProperty("$count").GetInt32(); i++)
                        {
                            list.Add(null);
                        }
                    }
                }
                // Unity object elements keep any reference they already have, and null slots get a
                // placeholder named field[i]. Non-null plain serializable elements are filled in
                // place, and all other elements are left as they are.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] == null || IsReference(elementType))
                    {
                        list[i] = list[i] ?? CreateValue(elementType, field.Name, owner, fieldPath + "[" + i + "]", name + "[" + i + "]");
                    }
                    else if (IsSerializableClass(elementType))
                    {
                        FillFields(list[i], owner, fieldPath + "[" + i + "]", name + "[" + i + "]");
                    }
                }
                field.SetValue(target, list);
            }
            else if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
            {
                // The cast to UnityEngine.Object in the condition above makes a destroyed Unity
                // object count as empty, just like null.
                field.SetValue(target, CreateValue(type, field.Name, owner, fieldPath, name));
            }
            else if (IsSerializableClass(type))
            {
                FillFields(value, owner, fieldPath, name);
            }
        }
    }

    /// <summary> A placeholder object, a blank asset, or a new serializable value for an empty field. </summary>
    private static object CreateValue(Type type, string fieldName, Transform owner, string path, string name)
    {
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            // Shared components take priority over new placeholders, but a GameObject field never
            // matches one, because no component is a GameObject.
            Component shared = s_shared.Find(c => type.IsInstanceOfType(c) && !(c is Transform));
            if (shared != null)
            {
                return shared;
            }
            // Whether a placeholder is a prefab is decided by the field name alone, for example
            // any name ending in Prefab or Prototype.
            bool isPrefab = fieldName.EndsWith("Prefab") || fieldName.EndsWith("Prototype") || Array.IndexOf(s_prefabFields, fieldName) >= 0;
            Type componentType = type == typeof(GameObject) ? typeof(Transform) : type;
            if (isPrefab)
            {
                // Prefab placeholders are not parented under the owner, and they are keyed by
                // their own path in the scene file.
                Component prefab = CreatePrefab(path, name, componentType);
                return type == typeof(GameObject) ? (object)prefab.gameObject : prefab;
            }
            GameObject go = CreateInactive(name, owner, componentType);
            Component component = go.GetComponent(componentType);
            // Its flag is switched on before filling, yet it only wakes once its owner is active
            // in the hierarchy, and a "$active" value in its own entry can still turn it off.
            go.SetActive(true);
            Fill(component, path);
            return type == typeof(GameObject) ? (object)go : component;
        }
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            var asset = (UnityEngine.Object)Activator.CreateInstance(type);
            asset.name = fieldName;
            return asset;
        }
        if (IsSerializableClass(type))
        {
            object value = Activator.CreateInstance(type, true);
            FillFields(value, owner, path, name);
            return value;
        }
        // Strings and every other type not handled above stay null.
        return null;
    }

    private static bool IsReference(Type type)
    {
        return typeof(UnityEngine.Object).IsAssignableFrom(type);
    }

    private static bool IsSerializableClass(Type type)
    {
        return type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) && type != typeof(string);
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        // The walk climbs through base classes and stops before MonoBehaviour or object, so
        // Unity's own fields are never touched, and DeclaredOnly reaches each private base field
        // exactly once.
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    yield return field;
                }
            }
        }
    }
}
