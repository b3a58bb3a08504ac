using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Pelriro.DMS
{
    public static class TaskUtilities
    {
        /// <summary>
        /// async void lets callers drop the task; any exception from it is caught and discarded
        /// without logging.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task)
        {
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
