// Stand-in for Unity's coroutine machinery: Coroutine, YieldInstruction and the yield instructions, run by StubRuntime.Step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine,
            AsyncOperation,
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal WaitKind m_Wait;
        internal long m_WaitFrame;
        internal float m_WaitUntil;
        internal Coroutine m_WaitCoroutine;
        internal AsyncOperation m_WaitOperation;
        private bool m_Running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
        }

        internal bool OwnerAlive
        {
            get { return !m_Owner.m_Destroyed && m_Owner.m_GameObject != null && m_Owner.m_GameObject.activeInHierarchy; }
        }

        // Is the thing this coroutine waits for over? (checked in the frame's coroutine pass)
        internal bool ReadyInUpdatePass(long frame)
        {
            switch (m_Wait)
            {
                case WaitKind.NextFrame:
                    return frame > m_WaitFrame;
                case WaitKind.Seconds:
                    return frame > m_WaitFrame && Time.time >= m_WaitUntil;
                case WaitKind.Coroutine:
                    return m_WaitCoroutine == null || m_WaitCoroutine.m_Done;
                case WaitKind.AsyncOperation:
                    return m_WaitOperation == null || m_WaitOperation.isDone;
                default:
                    return false;
            }
        }

        // Runs the coroutine until its next yield (or its end).
        internal void Advance(long frame)
        {
            if (m_Running || m_Done)
            {
                return;
            }
            m_Running = true;
            try
            {
                m_Wait = WaitKind.None;
                while (!m_Done)
                {
                    if (m_Stack.Count == 0)
                    {
                        m_Done = true;
                        break;
                    }
                    IEnumerator top = m_Stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        m_Done = true;
                        m_Stack.Clear();
                        StubRuntime.ReportException(e);
                        break;
                    }
                    if (m_Done)
                    {
                        break;
                    }
                    if (!moved)
                    {
                        if (m_Stack.Count > 0 && ReferenceEquals(m_Stack.Peek(), top))
                        {
                            m_Stack.Pop();
                        }
                        continue;
                    }
                    object y = top.Current;
                    if (y is IEnumerator nested)
                    {
                        m_Stack.Push(nested);
                        continue;
                    }
                    if (y is Coroutine co)
                    {
                        if (co.m_Done)
                        {
                            continue;
                        }
                        m_Wait = WaitKind.Coroutine;
                        m_WaitCoroutine = co;
                        break;
                    }
                    if (y is WaitForSeconds wfs)
                    {
                        m_Wait = WaitKind.Seconds;
                        m_WaitFrame = frame;
                        m_WaitUntil = Time.time + wfs.m_Seconds;
                        break;
                    }
                    if (y is WaitForEndOfFrame)
                    {
                        m_Wait = WaitKind.EndOfFrame;
                        m_WaitFrame = frame;
                        break;
                    }
                    if (y is AsyncOperation op)
                    {
                        if (op.isDone)
                        {
                            continue;
                        }
                        m_Wait = WaitKind.AsyncOperation;
                        m_WaitOperation = op;
                        break;
                    }
                    // null, WaitForFixedUpdate, anything else: next frame.
                    m_Wait = WaitKind.NextFrame;
                    m_WaitFrame = frame;
                    break;
                }
            }
            finally
            {
                m_Running = false;
            }
        }
    }

    internal static class CoroutineScheduler
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Start(Coroutine co)
        {
            s_Running.Add(co);
            co.Advance(StubRuntime.FrameIndex);
            if (co.m_Done)
            {
                s_Running.Remove(co);
            }
        }

        internal static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (match(co))
                {
                    co.Stop();
                }
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        internal static void RunUpdatePass(long frame)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                if (!co.OwnerAlive)
                {
                    co.Stop();
                    continue;
                }
                if (co.m_Wait != Coroutine.WaitKind.EndOfFrame && co.ReadyInUpdatePass(frame))
                {
                    co.Advance(frame);
                }
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        internal static void RunEndOfFramePass(long frame)
        {
            foreach (Coroutine co in s_Running.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                if (!co.OwnerAlive)
                {
                    co.Stop();
                    continue;
                }
                if (co.m_Wait == Coroutine.WaitKind.EndOfFrame)
                {
                    co.Advance(frame);
                }
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        internal static void Clear()
        {
            foreach (Coroutine co in s_Running)
            {
                co.Stop();
            }
            s_Running.Clear();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f)
                {
                    m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait)
                {
                    Reset();
                }
                return wait;
            }
        }

        public override void Reset()
        {
            m_WaitUntilTime = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_Predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Starts as done here, and nothing shown sets it back to false, so a coroutine that yields
        /// an operation carries on in the same step; in Unity, isDone turns true only once the
        /// operation has finished.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }
}
