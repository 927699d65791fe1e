// Stand-in for the Unity engine: GameObject with its components, activation and lifecycle calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_inScene;
        private readonly Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, false)
        {
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rectTransform, bool detached)
        {
            this.name = name;
            m_transform = rectTransform ? new RectTransform() : new Transform();
            AttachComponent(m_transform);
            if (!detached)
            {
                m_inScene = true;
                Engine.s_objects.Add(this);
            }
        }

        public Transform transform { get { return m_transform; } }

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag is
        /// set that is not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_inScene || !m_activeSelf)
                {
                    return false;
                }
                return m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            Engine.PropagateActivation(this, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary> Adds the components that the type requires first, as Unity does. </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            if (activeInHierarchy && component is MonoBehaviour)
            {
                Engine.Wake((MonoBehaviour)component);
            }
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
            if (m_inScene && component is MonoBehaviour)
            {
                Engine.s_behaviours.Add((MonoBehaviour)component);
            }
        }

        /// <summary> Makes a detached tree (a clone) part of the scene and wakes what is active. </summary>
        internal void EnterScene()
        {
            foreach (GameObject go in Engine.Subtree(this))
            {
                go.m_inScene = true;
                Engine.s_objects.Add(go);
                foreach (Component component in go.m_components)
                {
                    if (component is MonoBehaviour)
                    {
                        Engine.s_behaviours.Add((MonoBehaviour)component);
                    }
                }
            }
            Engine.PropagateActivation(this, false);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return m_components.Find(c => type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component component in m_components)
            {
                if (component is T)
                {
                    result.Add((T)(object)component);
                }
            }
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (GameObject go in Engine.Subtree(this))
            {
                if (includeInactive || go.activeInHierarchy || go.m_isAsset)
                {
                    result.AddRange(go.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        /// <summary> Calls the named method with the value on every behaviour that has it, as Unity's SendMessage does. </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in m_components.ToArray())
            {
                if (component is MonoBehaviour)
                {
                    Engine.Invoke((MonoBehaviour)component, methodName, value);
                }
            }
        }

        public static GameObject Find(string name)
        {
            return Engine.s_objects.Find(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The mesh is a new empty Mesh in this stub, unlike Unity, whose primitive gets the
            // built-in cylinder mesh.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<CapsuleCollider>();
            return go;
        }
    }

    public enum PrimitiveType
    {
        /// <summary>
        /// Only Cylinder exists in this stub, while Unity's enum also has Sphere, Capsule, Cube,
        /// Plane and Quad.
        /// </summary>
        Cylinder
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set
            {
                if (m_gameObject != null)
                {
                    m_gameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                var behaviour = this as MonoBehaviour;
                if (behaviour != null && behaviour.m_awoken && gameObject.activeInHierarchy)
                {
                    Engine.Invoke(behaviour, value ? "OnEnable" : "OnDisable", null);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && m_gameObject.activeInHierarchy; } }
    }
}
