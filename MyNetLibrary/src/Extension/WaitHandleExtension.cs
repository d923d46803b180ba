using System.Threading;
using System.Threading.Tasks;

namespace MyNetLibrary.Extension {
    public static class WaitHandleExtension {
        /// <summary>
        /// A task that completes when the handle is signalled; the wait runs on the thread pool.
        /// </summary>
        public static Task ToTask(this WaitHandle handle) {
            var completion = new TaskCompletionSource<object>();
            RegisteredWaitHandle registration = ThreadPool.RegisterWaitForSingleObject(handle,
                (state, timedOut) => completion.TrySetResult(null), null, Timeout.Infinite, true);
            completion.Task.ContinueWith(_ => registration.Unregister(null), TaskScheduler.Default);
            return completion.Task;
        }
    }
}
