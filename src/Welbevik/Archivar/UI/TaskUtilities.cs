using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.UI
{
    public static class TaskUtilities
    {
        /// <summary>
        /// Safely execute an "async" task in a fire and forget manner.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task)
        {
            // Any exception from the awaited task is swallowed, so failures never reach the caller
            // or the dispatcher.
            try
            {
                await task;
            }
            catch (Exception)
            {
            }
        }
    }
}
