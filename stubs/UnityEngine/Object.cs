// Stand-in for the Unity engine: Object, with Unity's null semantics for destroyed objects,
// deferred Destroy and Instantiate that clones a whole object tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable 660, 661
    /// <summary>
    /// Only == and != treat a destroyed object as null in this stub; Equals and GetHashCode stay
    /// the reference versions from System.Object, unlike Unity, which overrides them so that Equals
    /// also matches a destroyed object against null.
    /// </summary>
    public class Object
    {
        private string m_name = string.Empty;
        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary> Deferred to the end of the frame, as in Unity. </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Engine.QueueDestroy(obj);
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which marks the object so that loading a new
        /// scene does not destroy it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original);
        }
    }
#pragma warning restore 660, 661

    /// <summary> Copies object trees and the serialized fields of their components. </summary>
    internal static class Cloner
    {
        public static Object Clone(Object original)
        {
            if (original is GameObject || original is Component)
            {
                GameObject sourceRoot = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                GameObject cloneRoot = CloneTree(sourceRoot, null, map);
                cloneRoot.name = sourceRoot.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                {
                    if (pair.Key is Component && !(pair.Key is Transform))
                    {
                        CopySerializedFields(pair.Key, pair.Value, map);
                    }
                }
                // The clone is a scene object: it wakes now if it is active.
                cloneRoot.EnterScene();
                return map[original];
            }
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopySerializedFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform, true);
            clone.m_activeSelf = source.m_activeSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            map[source.transform] = clone.transform;
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;
            foreach (Component component in source.m_components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.name = component.name;
                clone.AttachComponent(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.transform.m_children)
            {
                CloneTree(child.gameObject, clone.transform, map);
            }
            return clone;
        }

        public static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, CloneValue(field.GetValue(source), map));
            }
            if (source is Behaviour)
            {
                ((Behaviour)target).m_enabled = ((Behaviour)source).m_enabled;
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType)
            {
                return value;
            }
            if (type.IsArray)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CloneValue(item, map));
                }
                return copy;
            }
            if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = Activator.CreateInstance(type, true);
                CopySerializedFields(value, copy, map);
                return copy;
            }
            // Unity does not serialize other types, so a clone keeps its own default.
            return null;
        }

        /// <summary> Public or [SerializeField] instance fields, base classes included. </summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsNotSerialized
                        && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }
    }
}
