// Stand-in for Unity's UnitySynchronizationContext (not the engine): what an await resumes on the main thread
// is queued and run in the next frame's update, as Unity does.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { d(s); done.Set(); }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was queued before this call; what those post in turn waits for the next frame.</summary>
        public void ExecuteTasks()
        {
            int count;
            lock (queue) count = queue.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) task;
                lock (queue) task = queue.Dequeue();
                try { task.callback(task.state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>The context of the calling thread, made the main thread's if it is not one yet.</summary>
        public static UnitySynchronizationContext Install()
        {
            if (Current is UnitySynchronizationContext context) return context;
            context = new UnitySynchronizationContext();
            SetSynchronizationContext(context);
            return context;
        }
    }
}
