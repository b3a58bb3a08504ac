using System;
using System.IO;
using System.Reflection;

namespace Welbevik.Archivar
{
    public static class ExceptionHelperEx
    {
        private const int ERROR_SHARING_VIOLATION = 32;
        private const int ERROR_LOCK_VIOLATION = 33;

        /// <summary>
        /// True when the exception or one of its inner exceptions is an IO error because another
        /// process holds the file.
        /// </summary>
        public static bool IsFileLockViolation(Exception ex)
        {
            for (var e = ex; e != null; e = e.InnerException)
            {
                var code = e.HResult & 0xFFFF;
                if (e is IOException && (code == ERROR_SHARING_VIOLATION || code == ERROR_LOCK_VIOLATION))
                    return true;
            }

            return false;
        }

        public static string GetFileLockMessage(Exception ex)
        {
            return ex.Message + Environment.NewLine + Environment.NewLine + "Die Datei wird von einem anderen Programm verwendet. Bitte schließen Sie die Datei dort und versuchen Sie es erneut.";
        }

        /// <summary>
        /// Replaces the message of an existing exception, keeping its type and stack trace.
        /// </summary>
        public static void SetMessage(Exception ex, string message)
        {
            typeof(Exception).GetField("_message", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(ex, message);
        }
    }
}
