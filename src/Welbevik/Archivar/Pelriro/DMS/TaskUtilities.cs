using System;
using System.Threading.Tasks;
using Welbevik.Archivar.Sage50.Auxiliary;

namespace Welbevik.Archivar.Pelriro.DMS
{
    public static class TaskUtilities
    {
        /// <summary>
        /// async void lets callers drop the task; any exception from it is caught and written to
        /// the log.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task, LogWriter logWriter)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                logWriter?.LogException(ex, "TaskUtilities.FireAndForgetSafeAsync() -> Fehler!");
            }
        }
    }
}
