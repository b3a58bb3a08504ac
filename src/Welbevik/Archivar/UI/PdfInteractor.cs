/*
 * Wraps the PDF editor in the main window's preview pane behind IPdfInteractor, so callers can
 * open, reopen, close, save and query documents without touching the view. Every member looks the
 * editor up again through the PdfEditor property. When the editor is missing, a member does
 * nothing or returns false, zero or null. Open keeps the zoom across a load, sets the section page
 * tags and then notifies mediator colleagues that a document opened. ReOpen runs Open again on the
 * editor's current path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

using MahApps.Metro.Controls.Dialogs;

using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.PdfView;
using Welbevik.Archivar.UI.Views;
using Welbevik.Archivar.UIServices;

namespace Welbevik.Archivar.UI
{
    public class PdfInteractor : IPdfInteractor
    {
        private readonly MainWindow _mainWindow;
        private readonly ISettings _settings;

        public PdfInteractor(IDialogService dialogService, ISettings settings)
        {
            // Only a dialog service whose MainWindow is this application's MainWindow is accepted;
            // a null service or any other window type throws, because the editor is reached
            // through that window.
            _mainWindow = dialogService?.MainWindow as MainWindow ?? throw new ArgumentNullException();
            _settings = settings ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Evaluated on every access, so it follows whatever editor the preview pane holds at that
        /// moment and yields null if the pane or the editor is absent.
        /// </summary>
        private PdfEditor PdfEditor => _mainWindow?.previewPane?.pdfEditor;
        public bool IsFileOpen => PdfEditor?.IsFileOpen ?? false;

        public bool HasChanges => PdfEditor?.HasChanges ?? false;

        public bool AreaSelectionEnabled
        {
            get => PdfEditor?.AreaSelectionEnabled ?? false;
            set
            {
                if (PdfEditor != null) PdfEditor.AreaSelectionEnabled = value;
            }
        }

        public bool PageSelectionEnabled
        {
            get => PdfEditor?.PageSelectionEnabled ?? false;
            set
            {
                if (PdfEditor != null) PdfEditor.PageSelectionEnabled = value;
            }
        }

        /// <summary>
        /// Item1 is the first and Item2 the last section page, both as zero-based indices; with no
        /// editor both are 0.
        /// </summary>
        public Tuple<int, int> GetSection() => new Tuple<int, int>(PdfEditor?.SectionFirstPage ?? 0, PdfEditor?.SectionLastPage ?? 0);

        public void SetSection(Tuple<int, int> section)
        {
            // A null section or a missing editor leaves the current tags unchanged.
            if (section != null && PdfEditor != null)
            {
                PdfEditor.SetFirstPageTag(section.Item1);
                PdfEditor.SetLastPageTag(section.Item2);
            }
        }

        public void ScrollToTop()
        {
            PdfEditor?.ScrollToTop();
        }

        public async Task Open(string filePath, bool isPreApprovalFile)
        {
            if (PdfEditor == null)
            {
                return;
            }

            // A path that does not exist closes the current document instead of loading, and no
            // opened notification is sent.
            if (!File.Exists(filePath))
            {
                Close();
                return;
            }

            // The zoom is read before loading and restored after it, so a new file keeps the
            // current zoom level.
            var zoom = PdfEditor.ZoomFactor;
            await PdfEditor.OpenFile(filePath, isPreApprovalFile);
            // The section covers all pages when the setting asks for it or the file is a
            // pre-approval file, so a 5-page file gets tags 0 and 4. Otherwise it covers only the
            // first page, from 0 to 0.
            if (_settings.SelectAllPages || isPreApprovalFile)
            {
                PdfEditor.SetFirstPageTag(0);
                PdfEditor.SetLastPageTag(PdfEditor.PageCount - 1);
            }
            else
            {
                PdfEditor.SetFirstPageTag(0);
                PdfEditor.SetLastPageTag(0);
            }

            PdfEditor.SetZoom(zoom);

            Mediator.NotifyColleagues(MediatorToken.DocumentOpenend(), null);
        }

        public async Task ReOpen(bool reloadViewerProperties)
        {
            if (PdfEditor == null)
            {
                return;
            }

            // Uses the editor's own path and pre-approval flag, so the section tags are reset just
            // as Open sets them.
            await Open(PdfEditor.FilePath, PdfEditor.IsPreApprovalFile);

            if (reloadViewerProperties)
            {
                PdfEditor.HideNotWorkingAnnotations();
            }
        }

        public void Close(bool fireEvents = true)
        {
            PdfEditor?.CloseFile(fireEvents);
        }

        public async Task Save(ProgressDialogController controller = null, bool showController = true, string customTitle = "")
        {
            // Held in a local so that the null check and the save use the same editor instance.
            var pdfEditor = PdfEditor;
            if (pdfEditor != null)
                await pdfEditor.SaveFile(controller, showController, customTitle);
        }

        public string GetTextFromArea(int pageIndex, RectangleF rect)
        {
            return PdfEditor?.GetText(pageIndex, rect);
        }
    }
}
