// Stand-in for Unity's UnitySynchronizationContext: a single-threaded queue pumped once per StubRuntime.Step.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class StubSynchronizationContext : SynchronizationContext
    {
        private struct WorkItem
        {
            public SendOrPostCallback Callback;
            public object State;
            public ManualResetEventSlim Done;
        }

        private readonly ConcurrentQueue<WorkItem> m_Queue = new ConcurrentQueue<WorkItem>();
        private readonly AutoResetEvent m_Signal = new AutoResetEvent(false);
        private int m_Outstanding;

        internal Thread MainThread;

        internal int Outstanding
        {
            get { return Volatile.Read(ref m_Outstanding); }
        }

        internal int QueueCount
        {
            get { return m_Queue.Count; }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            m_Queue.Enqueue(new WorkItem { Callback = d, State = state });
            m_Signal.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == MainThread)
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                m_Queue.Enqueue(new WorkItem { Callback = d, State = state, Done = done });
                m_Signal.Set();
                done.Wait();
            }
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref m_Outstanding);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref m_Outstanding);
        }

        internal void WaitForWork(TimeSpan timeout)
        {
            if (timeout > TimeSpan.Zero)
            {
                m_Signal.WaitOne(timeout);
            }
        }

        // Runs what was queued before this call; work queued while running waits for the next frame.
        internal void Pump()
        {
            int count = m_Queue.Count;
            for (int i = 0; i < count; i++)
            {
                WorkItem item;
                if (!m_Queue.TryDequeue(out item))
                {
                    break;
                }
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    StubRuntime.ReportException(e);
                }
                finally
                {
                    item.Done?.Set();
                }
            }
        }

        internal void Clear()
        {
            WorkItem item;
            while (m_Queue.TryDequeue(out item))
            {
                item.Done?.Set();
            }
            Interlocked.Exchange(ref m_Outstanding, 0);
        }
    }
}
