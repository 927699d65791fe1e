// Stand-in for the Unity engine: MonoBehaviour with coroutines and the yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        /// <summary> Runs the routine at once up to its first yield, then on later frames. </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            m_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.m_done = true;
                m_coroutines.Remove(coroutine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in m_coroutines)
            {
                coroutine.m_done = true;
            }
            m_coroutines.Clear();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    /// <summary> Waits on unscaled time, so it ends while timeScale is 0. </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        /// <summary>
        /// This type derives straight from YieldInstruction, unlike Unity, where it is a
        /// CustomYieldInstruction that the coroutine runner polls as an enumerator. Here
        /// Coroutine.IsReady resumes the routine once Time.s_unscaledTime reaches the stored end
        /// time.
        /// </summary>
        internal readonly float m_seconds;

        public WaitForSecondsRealtime(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        private object m_wait;
        private int m_waitFrame;
        private double m_waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        /// <summary> True when the routine may go on in this frame's coroutine pass. </summary>
        internal bool IsReady(bool fixedStep)
        {
            if (m_done)
            {
                return false;
            }
            if (fixedStep)
            {
                return m_wait is WaitForFixedUpdate;
            }
            if (m_waitFrame >= Time.frameCount || m_wait is WaitForFixedUpdate)
            {
                return false;
            }
            if (m_wait is WaitForSeconds)
            {
                return Time.s_time >= m_waitUntil;
            }
            if (m_wait is WaitForSecondsRealtime)
            {
                return Time.s_unscaledTime >= m_waitUntil;
            }
            if (m_wait is Coroutine)
            {
                return ((Coroutine)m_wait).m_done;
            }
            return true;
        }

        internal void Step()
        {
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool hasMore;
                try
                {
                    hasMore = top.MoveNext();
                }
                catch (System.Exception exception)
                {
                    Engine.Report(exception);
                    hasMore = false;
                    m_stack.Clear();
                }
                if (m_done)
                {
                    return;
                }
                if (!hasMore)
                {
                    if (m_stack.Count > 0)
                    {
                        m_stack.Pop();
                    }
                    if (m_stack.Count == 0)
                    {
                        m_done = true;
                        m_owner.m_coroutines.Remove(this);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    m_stack.Push((IEnumerator)current);
                    continue;
                }
                m_wait = current;
                m_waitFrame = Time.frameCount;
                if (current is WaitForSeconds)
                {
                    m_waitUntil = Time.s_time + ((WaitForSeconds)current).m_seconds;
                }
                else if (current is WaitForSecondsRealtime)
                {
                    m_waitUntil = Time.s_unscaledTime + ((WaitForSecondsRealtime)current).m_seconds;
                }
                return;
            }
        }
    }
}
