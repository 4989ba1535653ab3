// Stand-in for the Unity engine's coroutines, yield instructions and Time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress is only 0 or 1 in this stub, whereas Unity reports progress while loading and
        /// stops at 0.9 when scene activation is held back.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            isDone = true;
            if (completed != null) completed(this);
        }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Root;
        object m_wait;
        float m_waitUntil;
        int m_frame;
        /// <summary>
        /// Unity's Coroutine exposes no such member; the host uses it to tell when a coroutine has
        /// ended.
        /// </summary>
        public bool finished { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            Root = routine;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            m_stack.Clear();
            m_owner.m_coroutines.Remove(this);
        }

        bool Waiting(bool endOfFrame)
        {
            object w = m_wait;
            if (w is WaitForEndOfFrame) return !endOfFrame;
            if (endOfFrame) return true;
            if (m_frame == Time.frameCount) return true;
            if (w is WaitForSeconds) return Time.time < m_waitUntil;
            if (w is Coroutine) return !((Coroutine)w).finished;
            if (w is AsyncOperation) return !((AsyncOperation)w).isDone;
            return false;
        }

        internal void Resume(bool endOfFrame)
        {
            if (finished || Waiting(endOfFrame)) return;
            Step();
        }

        internal void Step()
        {
            while (!finished)
            {
                if (!m_owner || !m_owner.gameObject.activeInHierarchy) { Stop(); return; }
                IEnumerator top = m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Stop();
                    Debug.LogException(e);
                    // This stub rethrows to the caller after logging, whereas Unity logs a
                    // coroutine's exception and only stops that coroutine.
                    throw;
                }
                if (finished) return;
                if (!more)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator && y != top)
                {
                    m_stack.Push((IEnumerator)y);
                    continue;
                }
                if (top is CustomYieldInstruction) { SetWait(null); return; }
                SetWait(y);
                return;
            }
        }

        void SetWait(object y)
        {
            m_wait = y;
            m_frame = Time.frameCount;
            if (y is WaitForSeconds) m_waitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
        }
    }

    public static partial class Time
    {
        static float s_time, s_unscaledTime, s_deltaTime, s_unscaledDeltaTime;
        static int s_frameCount;
        public static float timeScale = 1f;
        public static float time { get { return s_time; } }
        public static float unscaledTime { get { return s_unscaledTime; } }
        public static float deltaTime { get { return s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static int frameCount { get { return s_frameCount; } }

        internal static void Advance(float dt)
        {
            s_frameCount++;
            s_unscaledDeltaTime = dt;
            s_unscaledTime += dt;
            s_deltaTime = dt * timeScale;
            s_time += s_deltaTime;
        }

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_deltaTime = s_unscaledDeltaTime = 0;
            s_frameCount = 0;
            timeScale = 1f;
        }
    }
}
