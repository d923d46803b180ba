using System;
using System.Threading.Tasks;

namespace ELeetX.Core
{
    public static class TaskExtension
    {
        /// <summary>
        /// Lets a task run on without waiting for it: completedCallback runs when it ends,
        /// errorCallback gets the exception it ends with.
        /// </summary>
        public static async void Await(this Task task, Action<Exception> errorCallback = null, Action completedCallback = null)
        {
            try
            {
                await task;
                completedCallback?.Invoke();
            }
            catch (Exception ex) when (errorCallback != null)
            {
                errorCallback(ex);
            }
        }
    }
}
