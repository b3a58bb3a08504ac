/*
 * Opens stored documents by starting explorer.exe on their file path. The two-argument Open gets
 * the path from ArchivarSettings using the client path, the optional password and the document id.
 * The one-argument Open takes a path directly. Both overloads pass the path to Run, which checks
 * that the file exists and starts the process. Run returns failures, including exceptions it
 * catches, as a BelegOpenResult.
 */
namespace Welbevik.Archivar.Sage50.Shared
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Auxiliary;
    using Welbevik.Archivar.Pelriro.Auxiliary;

    public class BelegOpener
    {
        protected readonly LogWriter _logWriter;
        /// <summary>
        /// May be null; it is handed to ArchivarSettings when a document path is resolved.
        /// </summary>
        private readonly string _passwd;

        public BelegOpener(LogWriter logWriter, string passwd = null)
        {
            _logWriter = logWriter ?? throw new ArgumentNullException();
            _passwd = passwd;
        }

        public BelegOpenResult Open(string mandantPath, string docId)
        {
            if (string.IsNullOrEmpty(mandantPath) || string.IsNullOrEmpty(docId))
            {
                return new BelegOpenResult(false, "Mandantpfad oder BelegNr ist leer");
            }

            _logWriter.Log("BelegOpener.Open: (mandantPath: {0}, docId: {1})", mandantPath, docId);

            var filePath = ArchivarSettings.GetDocumentFilePath(mandantPath, _passwd, docId);

            _logWriter.Log("BelegOpener.Open: {0}", filePath);

            return Run(filePath, docId);
        }

        /// <summary>
        /// The result is dropped, and the path also serves as the label in Run's not-found message.
        /// </summary>
        public void Open(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            _logWriter.Log("BelegOpener.Open: (File-Path: {0})", path);
            Run(path, path);
        }

        protected BelegOpenResult Run(string belegFilePath, string belegNr)
        {
            try
            {
                // A null or missing file returns a failure without starting any process.
                if (string.IsNullOrEmpty(belegFilePath) || !File.Exists(belegFilePath))
                {
                    return new BelegOpenResult(false, $"Beleg {belegNr} wurde nicht gefunden");
                }

                using var process = new Process();
                // The quotes keep a path containing spaces together as one argument to
                // explorer.exe.
                var processStartInfo = new ProcessStartInfo
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "explorer.exe",
                    Arguments = "\"" + belegFilePath + "\"",
                    UseShellExecute = false
                };
                process.StartInfo = processStartInfo;
                // Run does not wait for explorer to finish, so success means only that the process
                // was started.
                process.Start();
            }
            catch (Exception ex)
            {
                _logWriter.LogException(ex, $"BelegOpener.Run failed! (path: {belegFilePath})");
                return new BelegOpenResult(false, "Es ist ein unerwarteter Fehler aufgetreten.");
            }

            return new BelegOpenResult(true, "");
        }
    }
}
