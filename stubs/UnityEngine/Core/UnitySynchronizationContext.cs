// Stand-in for Unity's UnitySynchronizationContext (not the engine): awaits in game code resume on the main thread, in the frame.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The main thread's context, as Unity installs it: work posted from any thread (an await that
    /// finished) waits in a queue and runs on the main thread in the next frame, after the coroutines.
    /// </summary>
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        internal static readonly UnitySynchronizationContext main = new UnitySynchronizationContext();

        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        /// <summary>Makes it the calling thread's context: the thread that runs the frames is Unity's main thread.</summary>
        internal static void Install()
        {
            if (Current != main) SetSynchronizationContext(main);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            d(state);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>Runs what was queued before the call; work queued meanwhile waits for the next frame.</summary>
        internal void ExecuteTasks()
        {
            int count = queue.Count;
            for (int i = 0; i < count && queue.TryDequeue(out var work); i++)
            {
                try
                {
                    work.callback(work.state);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            while (queue.TryDequeue(out _)) { }
        }
    }
}
