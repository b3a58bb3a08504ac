using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Pdf;

namespace Welbevik.Archivar.Services
{
    /// <summary>
    /// Prepares the chosen files for opening: a pre-approval file opens as it is; several files are
    /// joined into the temporary work file; a single file opens as a copy in the work file or as
    /// the original.
    /// </summary>
    public class DocumentPreparingService : IDocumentPreparingService
    {
        private const string WorkFileName = "TempWorkFile.pdf";
        private readonly IPdfHandler _pdfHandler;

        public DocumentPreparingService(IPdfHandler pdfHandler)
        {
            _pdfHandler = pdfHandler ?? throw new ArgumentNullException();
        }

        public bool IsPreApprovalFile { get; private set; }

        /// <summary>
        /// The PDF passed on the command line, prepared as a copy (a pre-approval file as it is), or null when there is none.
        /// </summary>
        public string GetStartDocument()
        {
            var startDocument = Environment.GetCommandLineArgs().Skip(1)
                .FirstOrDefault(a => a.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && File.Exists(a));
            IsPreApprovalFile = startDocument?.EndsWith(PelriroFilingHelper.PreApprovalFileSuffix) == true;
            // Task.Run keeps the copy off the UI thread's context, so blocking here cannot deadlock.
            return startDocument == null ? null : Task.Run(() => PrepareAsync(new[] { startDocument }, true)).GetAwaiter().GetResult();
        }

        public async Task<string> PrepareAsync(string[] files, bool createCopy)
        {
            IsPreApprovalFile = false;
            if (files == null || files.Length == 0)
                return "";

            IsPreApprovalFile = files.Length == 1 && files[0].EndsWith(PelriroFilingHelper.PreApprovalFileSuffix);
            if (IsPreApprovalFile || (files.Length == 1 && !createCopy))
                return files[0];

            var workFile = Path.Combine(TempFileHelper.GetDirectory(), WorkFileName);
            await Task.Run(() =>
            {
                if (files.Length > 1)
                    _pdfHandler.Concatenate(files, workFile);
                else
                    File.Copy(files[0], workFile, true);
            });
            return workFile;
        }
    }
}
