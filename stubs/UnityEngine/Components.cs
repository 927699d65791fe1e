// Stand-in for the Unity engine's curves, physics, rendering, audio and animation: plain holders
// of what the game sets, with a simple rigidbody fall and AnimationCurve evaluation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public int length { get { return keys.Length; } }

        public Keyframe this[int index] { get { return keys[index]; } }

        /// <summary> Hermite between the keys around the time, clamped to the end keys outside them. </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 1;
            while (keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = keys[i - 1];
            Keyframe k1 = keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0 || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
                + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    /// <summary> Falls under gravity and its velocity while not kinematic and awake; no collisions. </summary>
    public class Rigidbody : Component
    {
        private Vector3 m_velocity;
        private bool m_isKinematic;
        private bool m_sleeping;

        public float mass { get; set; } = 1;
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 angularVelocity { get; set; }

        public Vector3 velocity
        {
            get { return m_velocity; }
            set
            {
                m_velocity = value;
                m_sleeping = false;
            }
        }

        /// <summary>
        /// This property is set-only here, unlike Unity's readable one. A body also sleeps only
        /// after Sleep, never by itself as in Unity.
        /// </summary>
        public bool isKinematic
        {
            set
            {
                m_isKinematic = value;
                m_sleeping = false;
            }
        }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// The velocity changes at once, while Unity applies added forces at the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    velocity += force / mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                default:
                    velocity += force;
                    break;
            }
        }

        /// <summary>
        /// Unity's version also takes an upwards modifier and a mode that defaults to Force. This
        /// one always applies an impulse, with falloff linear in the distance from the body's
        /// position.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 offset = position - explosionPosition;
            float distance = offset.magnitude;
            if (distance <= explosionRadius)
            {
                float falloff = explosionRadius > 0 ? 1 - distance / explosionRadius : 1;
                AddForce(offset.normalized * explosionForce * falloff, ForceMode.Impulse);
            }
        }

        public void Sleep()
        {
            m_sleeping = true;
        }

        internal static void Simulate(float step)
        {
            foreach (GameObject go in Engine.s_objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Rigidbody body in go.GetComponents<Rigidbody>())
                {
                    if (body.m_isKinematic || body.m_sleeping)
                    {
                        continue;
                    }
                    if (body.useGravity)
                    {
                        body.m_velocity += Physics.gravity * step;
                    }
                    if ((body.constraints & RigidbodyConstraints.FreezePositionX) != 0)
                    {
                        body.m_velocity.x = 0;
                    }
                    if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0)
                    {
                        body.m_velocity.y = 0;
                    }
                    if ((body.constraints & RigidbodyConstraints.FreezePositionZ) != 0)
                    {
                        body.m_velocity.z = 0;
                    }
                    // Angular velocity is never applied, so the rotation stays as set.
                    body.position += body.m_velocity * step;
                }
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
    }

    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
        }

        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    [Serializable]
    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary> Main is the active camera tagged MainCamera. </summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.s_objects)
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera != null && camera.enabled)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The size is a fixed 1080 by 1920, not the screen's.
        /// </summary>
        public int pixelWidth { get { return 1080; } }
        public int pixelHeight { get { return 1920; } }

        public Ray ViewportPointToRay(Vector3 position)
        {
            // The field of view is ignored. A fixed 9:16 aspect (0.5625 = 1080/1920) and a depth
            // of 1.7 set the ray direction.
            Vector3 direction = new Vector3((position.x - 0.5f) * 2 * 0.5625f, (position.y - 0.5f) * 2, 1.7f);
            return new Ray(transform.position, transform.rotation * direction);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = Color.white;
    }

    public static class QualitySettings
    {
        public static int GetQualityLevel()
        {
            // This always gives level 0 here.
            return 0;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    [Serializable]
    public class AudioClip : Object
    {
        public float length = 0.5f;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    /// <summary> Plays for its clip's length on unscaled time, or until stopped; loops keep playing. </summary>
    public class AudioSource : Behaviour
    {
        private bool m_playing;
        private float m_startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public float time { get; set; }
        /// <summary>
        /// With no setter this stays false, so no clip loops, unlike Unity, where loop is settable.
        /// </summary>
        public bool loop { get; }

        public bool isPlaying
        {
            // Pitch and time play no part in when a clip ends here.
            get { return m_playing && clip != null && (loop || Time.unscaledTime - m_startTime < clip.length); }
        }

        public void Play()
        {
            m_playing = true;
            m_startTime = Time.unscaledTime;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }

    [Serializable]
    public class AnimationClip : Object
    {
        public float length;
    }

    /// <summary> An Animation with no clip plays a blank clip of length 0. </summary>
    public class Animation : Behaviour
    {
        [SerializeField] private AnimationClip m_clip;

        public AnimationClip clip
        {
            get
            {
                if (m_clip == null)
                {
                    // Unity gives null for an Animation with no clip.
                    m_clip = new AnimationClip();
                }
                return m_clip;
            }
        }

        /// <summary>
        /// Nothing animates, and Play always returns true.
        /// </summary>
        public bool Play()
        {
            return true;
        }

        public bool Play(string animation)
        {
            return true;
        }
    }
}
