using System;

namespace Welbevik.Archivar
{
    /// <summary>
    /// Writes exceptions to the program's log folder while logging is active.
    /// </summary>
    public interface IExceptionUtility
    {
        bool IsLoggingActive { get; set; }

        string LogPath { get; }

        void LogException(Exception ex, string text);
    }
}
