/*
 * Appends tab-separated entries, each stamped with local time, process id and user name, to one
 * text file per day in a folder fixed at construction. Each public method checks IsEnabled through
 * ContinueLogging, then formats its text for InternalLog or, for exceptions, writes its own block
 * to the same daily file. Every failure inside is swallowed, so logging never throws to the caller
 * and a failed entry is just lost.
 */
using Archivar.DataExtern;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Pelriro.Auxiliary;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Welbevik.Archivar.Sage50.Auxiliary
{
    public class LogWriter
    {
        private readonly string _logPath;

        public LogWriter()
        {
            // Path and flag are read once here, so later settings changes don't reach an existing
            // instance; IsEnabled can still be set directly.
            _logPath = SageFilingHelper.GetPelriroLoggingPath();

            IsEnabled = ArchivarSettings.GetPelriroLoggingActive();
        }

        public bool IsEnabled { get; set; }

        public void Log(string text)
        {
            if (!ContinueLogging())
                return;

            try
            {
                InternalLog(text);
            }
            catch { }
        }

        public void Log(string format, params object[] args)
        {
            if (!ContinueLogging())
                return;

            try
            {
                // A placeholder without a matching argument throws FormatException, which the
                // catch absorbs, so nothing is written.
                var text = string.Format(format, args);

                InternalLog(text);
            }
            catch { }
        }

        public void LogObj(object obj, string title = null)
        {
            if (!ContinueLogging())
                return;

            try
            {
                var text = JsonHelper.SerializeJson<object>(obj);

                // A null or empty title logs the JSON alone; otherwise title and JSON are joined
                // by one space.
                InternalLog(string.IsNullOrEmpty(title) ? text : title + " " + text);
            }
            catch { }
        }

        public void LogException(Exception ex, string title = "Fehler!")
        {
            if (!ContinueLogging())
                return;

            try
            {
                var now = DateTime.Now;
                var proc = Process.GetCurrentProcess();
                var user = Environment.UserName;

                var text = string.Format("{0:yyyy.MM.dd-HH.mm.ss}\t{1}\t{2}\t{3}", now, proc.Id, user, title);

                using (StreamWriter w = File.AppendText(Path.Combine(_logPath, string.Format("Log_{0:yyyy-MM-dd}.txt", DateTime.Now))))
                {
                    w.WriteLine(text);
                    w.WriteLine("Source: " + ex.Source);
                    w.WriteLine("Message: " + ex.Message);
                    w.WriteLine("Stacktrace: " + ex.StackTrace);
                    // With no inner exception, ?. yields null and these two lines end right after
                    // their label.
                    w.WriteLine("InnerMessage: " + ex.InnerException?.Message);
                    w.WriteLine("InnerStacktrace: " + ex.InnerException?.StackTrace);
                }
            }
            catch { }
        }

        private bool ContinueLogging()
        {
            return IsEnabled;
        }

        private void InternalLog(string text)
        {
            var now = DateTime.Now;
            var proc = Process.GetCurrentProcess();
            var user = Environment.UserName;

            var format = "{0:yyyy.MM.dd-HH.mm.ss}\t{1}\t{2}\t{3}";

            // Yields the timestamp as yyyy.MM.dd-HH.mm.ss, then process id, user and text,
            // tab-separated; DateTime.Now is read again for the file name, so an entry written
            // across midnight can land in the next day's file.
            text = string.Format(format, now, proc.Id, user, text);

            using (StreamWriter w = File.AppendText(Path.Combine(_logPath, string.Format("Log_{0:yyyy-MM-dd}.txt", DateTime.Now))))
                w.WriteLine(text);
        }
    }
}
