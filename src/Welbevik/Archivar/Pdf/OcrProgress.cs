using System;

namespace Welbevik.Archivar.Pdf
{
    /// <summary>
    /// Progress of a bulk recognition: a file started (IsFileProcess false) or finished, with its
    /// error if it failed.
    /// </summary>
    public class OcrProgress
    {
        public string Message { get; set; }

        public bool HasError { get; set; }

        public string FullPath { get; set; }

        public bool IsFileProcess { get; set; }

        public Exception Exception { get; set; }
    }
}
