/*
 * Routes posted callbacks to thread-pool worker threads without waiting, while sent callbacks run
 * at once on the caller's own thread.
 */
using System.Threading;

namespace RenvoVo.Server
{
    public class WorkerThreadPoolSynchronizer : SynchronizationContext
    {
        public override void Post(SendOrPostCallback method, object state)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(method), state);
        }

        public override void Send(SendOrPostCallback method, object state)
        {
            method(state);
        }
    }
}
