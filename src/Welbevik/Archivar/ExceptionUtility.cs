using System;
using System.Diagnostics;
using System.IO;
using Welbevik.Archivar.Services;

namespace Welbevik.Archivar
{
    /// <summary>
    /// Appends each exception to one file per day (Log_yyyy-MM-dd.txt) under the AppData folder's
    /// Logs; the program version is written with every entry.
    /// </summary>
    public class ExceptionUtility : IExceptionUtility
    {
        private readonly string _version;

        public ExceptionUtility(string version)
        {
            _version = version;
            LogPath = new AppDataHandler("Welbevik", "Archivar").BuildPath("Logs");
            IsLoggingActive = true;
        }

        public bool IsLoggingActive { get; set; }

        public string LogPath { get; }

        public void LogException(Exception ex, string text)
        {
            if (!IsLoggingActive)
                return;

            try
            {
                Directory.CreateDirectory(LogPath);
                var header = string.Format("{0:yyyy.MM.dd-HH.mm.ss}\t{1}\t{2}\t{3}\t{4}", DateTime.Now, Process.GetCurrentProcess().Id, Environment.UserName, _version, text);

                using (StreamWriter w = File.AppendText(Path.Combine(LogPath, string.Format("Log_{0:yyyy-MM-dd}.txt", DateTime.Now))))
                {
                    w.WriteLine(header);
                    w.WriteLine("Source: " + ex?.Source);
                    w.WriteLine("Message: " + ex?.Message);
                    w.WriteLine("Stacktrace: " + ex?.StackTrace);
                    w.WriteLine("InnerMessage: " + ex?.InnerException?.Message);
                    w.WriteLine("InnerStacktrace: " + ex?.InnerException?.StackTrace);
                }
            }
            catch { }
        }
    }
}
