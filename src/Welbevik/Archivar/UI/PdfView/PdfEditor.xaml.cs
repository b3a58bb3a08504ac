/*
 * Wraps a PDF viewer control in a WPF user control that opens, edits, saves and closes one PDF
 * file at a time and reports page-range and area selections to its host. Callers open a file with
 * OpenFile and mark the section's first and last pages, which raises FirstLastPageSelected. With
 * page or area selection on, a page click saves pending edits and then raises AreaSelected with a
 * page index and, for area selection, a rectangle in PDF points. The edited flag is shared with
 * the viewer through a two-way binding made in OnApplyTemplate, and the save prompt on window
 * closing depends on it. Free-text annotation font settings are read when the viewer or a document
 * loads and stored on close, and a news document is downloaded into a rich text box when the
 * viewer loads or a document unloads.
 */
namespace Welbevik.Archivar.UI.PdfView {
    using MahApps.Metro.Controls.Dialogs;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Exporting;
    using Syncfusion.Pdf.Graphics;
    using Syncfusion.Pdf.Parsing;
    using Syncfusion.Windows.Controls.RichTextBoxAdv;
    using Syncfusion.Windows.PdfViewer;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using Archivar.UI;
    using Archivar.UI.Models;
    using Archivar.UI.Views;
    using MahApps.Metro.Controls;
    using UIServices;
    using Welbevik.Archivar.UIServices;
    using Point = System.Windows.Point;

    /// <summary>
    /// Interaktionslogik für PdfEditor.xaml
    /// </summary>
    public partial class PdfEditor : UserControl {
#pragma warning disable CS0169 // Field nie verwendet
#pragma warning disable CS0414 // debugging 

        /// <summary>
        /// These services stay null until OnApplyTemplate finds a MainWindow ancestor whose data
        /// context is the main window view model.
        /// </summary>
        private IExceptionUtility _exceptionUtility;
        private IDialogService _dialogService;
        private Settings.ISettings _settings;

        /// <summary>
        /// Path of the file in the viewer; SaveFile writes back to it and DeleteFile deletes it,
        /// and CloseFile does not clear it.
        /// </summary>
        private string _currentFilePath;
        /// <summary>
        /// Pre-approval files get no viewer context menu, and after a page removal past the section
        /// end they get the whole document selected.
        /// </summary>
        private bool _isPreApprovalFile;

        /// <summary>
        /// State of a two-click area selection: mouseDownPos is the first click in viewer pixels
        /// for drawing the box, mouseDownPagePos is the same click in PDF points for the reported
        /// rectangle, and mouseDown tells whether the next page click finishes the selection.
        /// </summary>
        private Point mouseDownPos;
        private PointF mouseDownPagePos;
        private bool mouseDown = false;

        /// <summary>
        /// Bound two-way to the viewer's own edited flag in OnApplyTemplate; OpenFile and a
        /// successful SaveFile clear it.
        /// </summary>
        public static readonly DependencyProperty IsDocumentEditedProperty =
            DependencyProperty.Register("IsDocumentEdited", typeof(bool), typeof(PdfEditor),
                                        new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Setting this or AreaSelectionEnabled to true through the CLR property resets the toolbar
        /// to the select tool; WPF bindings call SetValue directly and skip that step.
        /// </summary>
        public static readonly DependencyProperty PageSelectionEnabledProperty =
            DependencyProperty.Register("PageSelectionEnabled", typeof(bool), typeof(PdfEditor),
                                        new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty AreaSelectionEnabledProperty =
            DependencyProperty.Register("AreaSelectionEnabled", typeof(bool), typeof(PdfEditor),
                                        new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Culture and localization resources are set before InitializeComponent, so they are in
        /// place when the XAML creates the viewer and the rich text box.
        /// </summary>
        public PdfEditor() {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-CH");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-CH");
            // Handling of Localization Resources            
            LocalizationManager.SetResources(typeof(StaticConfig).Assembly, "Welbevik.Archivar");
            RichTextBoxAdvLocalizationResourceAccessor.Instance.SetResources(typeof(StaticConfig).Assembly, "Welbevik.Archivar");

            InitializeComponent();

            //remove open,save, new, print, and undo button
            this.pdfViewerControl1.ToolbarSettings.ShowFileTools = false;
            this.pdfViewerControl1.FormSettings.IsIconVisible = false;
            //set zoom pecentage
            this.pdfViewerControl1.MaximumZoomPercentage = 400;
            // The 10 to 400 range is also the range the Ctrl+plus and Ctrl+minus shortcuts check
            // before stepping the zoom by 20.
            this.pdfViewerControl1.MinimumZoomPercentage = 10;

            //Events
            this.pdfViewerControl1.ErrorOccurred += PdfViewerControl1_ErrorOccurred;
            // PageClicked drives page and area selection, Loaded and DocumentLoaded apply the
            // stored annotation font settings, and DocumentUnloaded reloads the news.
            this.pdfViewerControl1.PageClicked += PdfViewerControl1_PageClicked;
            this.pdfViewerControl1.Loaded += PdfViewerControl1_Loaded;
            this.pdfViewerControl1.DocumentLoaded += PdfViewerControl1_DocumentLoaded;
            this.pdfViewerControl1.PageRemoved += PdfViewerControl1_PageRemoved;
            this.pdfViewerControl1.PreviewKeyDown += PdfViewerControl1_PreviewKeyDown;
            this.pdfViewerControl1.DocumentUnloaded += PdfViewerControl1_DocumentUnloaded;
            // The binding to the viewer's flag does not exist yet; it is created in
            // OnApplyTemplate.
            this.IsDocumentEdited = false;
        }

        /// <summary>
        /// Hooks into the hosting main window once the template is applied: Closing is subscribed
        /// so unsaved changes can be offered for saving, and the exception, dialog and settings
        /// services are taken from its view model. With no MainWindow ancestor none of this
        /// happens, but the binding is still created.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            MainWindow mainWindow = VisualTreeHelperEx.FindParent<MainWindow>(this);

            if (mainWindow != null) {
                mainWindow.Closing += Window_Closing;
                // Each of the three pattern matches yields null when the data context is not the
                // main window view model.
                _exceptionUtility = mainWindow.DataContext is ViewModels.MainWindowViewModel mainWindowViewModel ? mainWindowViewModel.ExceptionUtility : null;
                _dialogService = mainWindow.DataContext is ViewModels.MainWindowViewModel mainWindowVm ? mainWindowVm.DialogService : null;
                _settings = mainWindow.DataContext is ViewModels.MainWindowViewModel mainWindowVM ? mainWindowVM.Settings : null;
            }

            //Binding for PDFViewer
            var binding = new Binding("IsDocumentEdited");
            binding.Source = this;
            // TwoWay pushes the viewer's own edited flag into this control's IsDocumentEdited, so
            // edits made with the viewer's toolbar are reflected in HasChanges, and clearing
            // IsDocumentEdited here after a save also resets the viewer's flag, so later edits
            // set it again.
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // Binds the viewer's IsDocumentEdited, as target, to this control's property of the
            // same name, as source.
            BindingOperations.SetBinding(this.pdfViewerControl1, PdfViewerControl.IsDocumentEditedProperty, binding);
        }

        /// <summary>
        /// Runs when the viewer is loaded and its template exists, which HideNotWorkingAnnotations
        /// needs to find the toolbar buttons by name; the news is loaded first, then the buttons
        /// are hidden, then the font settings are applied.
        /// </summary>
        private async void PdfViewerControl1_Loaded(object sender, RoutedEventArgs e) {
            await LoadNewsAsync();
            HideNotWorkingAnnotations();
            await InitializeAnnotationSettingsAsync();
        }

        #region File handling
        /// <summary>
        /// Open a pdf file in edit mode
        /// </summary>
        /// <param name="filePath"></param>        
        public async Task OpenFile(string filePath, bool isPreApprovalFile) {
            // Closes the previous document with fireEvents false, so no DocumentClosed is
            // broadcast between two files; CloseFile still stores the font settings and resets the
            // section to 0..0.
            if (this.pdfViewerControl1.LoadedDocument != null) {
                CloseFile(false);
            }

            // Path and flag are set before loading, so they name the requested file even when
            // loading fails.
            _currentFilePath = filePath;
            _isPreApprovalFile = isPreApprovalFile;

            try {
                await this.pdfViewerControl1.LoadAsync(filePath);
                // Cleared after the load, so a freshly opened file reports no changes.
                this.IsDocumentEdited = false;

                if (this.pdfViewerControl1.ContextMenu != null) {
                    // IsOpen false closes a menu left open from the previous document.
                    this.pdfViewerControl1.ContextMenu.Visibility = _isPreApprovalFile ? Visibility.Collapsed : Visibility.Visible;
                    this.pdfViewerControl1.ContextMenu.IsOpen = false;
                }
            }
            catch (Exception ex) {
                // The error is logged and shown but not rethrown, so a caller learns of a failed
                // load only through IsFileOpen.
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.OpenFile()");
                await _dialogService.ShowError("Fehler beim Anzeigen der Datei", "Datei kann nicht angezeigt werden.", 0, true);
            }

            // Runs after a failed load as well and then returns early because no document is
            // loaded.
            this.FitToHeight();
        }

        /// <summary>
        /// Writes the loaded document back to the path it was opened from, and only when HasChanges
        /// is true. With showController it either opens its own progress dialog and hides it in
        /// finally, or retitles the dialog the caller passed, which stays the caller's to close.
        /// Failures get a German message and are rethrown; file-lock failures are wrapped in an
        /// ApplicationException carrying the lock message.
        /// </summary>
        public async Task SaveFile(ProgressDialogController controller = null, bool showController = true, string customTitle = "") {
            var closeController = false;
            try {
                // Only save if PDFEditor has content loaded with unsaved changes
                if (this.HasChanges) {
                    if (showController) {
                        // show that something is happening
                        string title = !string.IsNullOrEmpty(customTitle) ? customTitle : "Dokument speichern";
                        string message = "Das offene PDF Dokument wird gespeichert...";

                        if (controller == null) {
                            closeController = true;
                            controller = await _dialogService.ShowProgressAsync(title, message, true, true);
                        }
                        else {
                            controller.SetTitle(title);
                            controller.SetMessage(message);
                        }

                        // Waits 300 ms after the dialog appears, so even a fast save leaves it
                        // visible for a moment.
                        await Task.Delay(300);
                    }

                    // the saving process itself
                    await Task.Factory.StartNew(() => this.pdfViewerControl1.LoadedDocument.Save(_currentFilePath));

                    // Cleared only after a successful save; through the two-way binding this also
                    // resets the viewer's flag, so later edits set it again.
                    this.IsDocumentEdited = false;
                }
            }
            catch (Exception exception) {
                ExceptionHelperEx.SetMessage(exception, "Die Änderungen des Dokuments konnten nicht gespeichert werden." + Environment.NewLine + Environment.NewLine + exception.Message);

                // Window_Closing shows the message of an ApplicationException as it is and
                // replaces any other message with a generic one.
                if (ExceptionHelperEx.IsFileLockViolation(exception)) {
                    throw new ApplicationException(ExceptionHelperEx.GetFileLockMessage(exception), exception);
                }
                else {
                    throw exception;
                }
            }
            finally {
                // Only a dialog that this call opened is hidden here.
                if (closeController)
                    await _dialogService.HideProgress(controller);
            }
        }

        /// <summary>
        /// Closes the loaded file
        /// </summary>
        /// <param name="fireEvents"></param>
        public void CloseFile(bool fireEvents = true) {
            // The font settings are stored before unloading, because that save is skipped once
            // LoadedDocument is null; the call blocks until the save task ends.
            Task.Run(() => SavePdfViewerLastValuesAsync()).GetAwaiter().GetResult();

            this.pdfViewerControl1.Unload(true);

            // Resets the section to page 0 and raises FirstLastPageSelected with 0 and 0, so
            // listeners see the cleared range.
            SectionFirstPage = 0;
            SectionLastPage = 0;
            this.OnFirstLastPageSelected();


            // OpenFile passes false here, so only a close requested by a caller broadcasts
            // DocumentClosed through the mediator.
            if (fireEvents)
                Mediator.NotifyColleagues(MediatorToken.DocumentClosed(), null);
        }
        #endregion

        #region Pdf editing
        /// <summary>
        /// Sets the zero-based first page of the section and pulls the last page up when needed, so
        /// after either setter the first page never exceeds the last. Example with 10 pages and a
        /// section of 2..5: SetFirstPageTag(7) gives 7..7. A negative index, an index above
        /// PageCount or no open file leaves everything unchanged and raises no event.
        /// </summary>
        public void SetFirstPageTag(int pageNr) {
            if (!((pageNr >= 0) &&
                  (pageNr <= this.pdfViewerControl1.PageCount) &&
                  IsFileOpen))
                return;

            this.SectionFirstPage = pageNr;

            if (this.SectionLastPage < this.SectionFirstPage) {
                this.SectionLastPage = this.SectionFirstPage;
            }

            this.OnFirstLastPageSelected();
        }

        /// <summary>
        /// Mirror of SetFirstPageTag that pushes the first page down instead: with a section of
        /// 6..8, SetLastPageTag(3) gives 3..3.
        /// </summary>
        public void SetLastPageTag(int pageNr) {
            if (!((pageNr >= 0) &&
                  (pageNr <= pdfViewerControl1.PageCount) &&
                  IsFileOpen))
                return;

            this.SectionLastPage = pageNr;

            if (this.SectionFirstPage > this.SectionLastPage) {
                this.SectionFirstPage = this.SectionLastPage;
            }

            OnFirstLastPageSelected();
        }

        /// <summary>
        /// Scroll pdf viewer to top
        /// </summary>
        public void ScrollToTop() {
            this.pdfViewerControl1.ScrollTo(0.0);
        }
        #endregion

        #region convert
        /// <summary>
        /// Renders a page through the viewer first and, when that yields null (as it also does
        /// after logging an exception), exports it from the loaded document at 150 dpi. Returns
        /// null when no file is open or the fallback throws.
        /// </summary>
        public Bitmap GetPageAsBitmap(int pageIndex) {
            if (!IsFileOpen)
                return null;


            try {
                var bitmap = GetBitmapFromPDfViewer(pageIndex);
                if (bitmap == null) bitmap = GetBitmapFromLoadedPDF(pageIndex);
                return bitmap;
            }
            catch (Exception ex) {
                _exceptionUtility.LogException(ex, Environment.UserName + ": PdfEditor.GetPageAsBitmap()");
                return null;
            }
        }

        private Bitmap GetBitmapFromLoadedPDF(int pageIndex) {
            return this.pdfViewerControl1.LoadedDocument.ExportAsImage(pageIndex, 150, 150);
        }

        /// <summary>
        /// Copies the single page into a new in-memory document, removes every image found on it,
        /// saves and reloads that copy and renders its page 0 at 150 dpi, so the bitmap shows the
        /// page without its embedded images. The document shown in the viewer is not touched.
        /// Returns null when no document is loaded or any step throws.
        /// </summary>
        public Bitmap GetBitmapFromLoadedPDFWithoutImages(int pageIndex) {
            Bitmap bitmap = null;
            try {
                if (this.pdfViewerControl1.LoadedDocument != null) {
                    using (var document = new PdfDocument()) {
                        document.EnableMemoryOptimization = true;
                        document.ImportPage(this.pdfViewerControl1.LoadedDocument, pageIndex);

                        // ImportPage placed the only page of the new document at index 0.
                        PdfPageBase page = document.Pages[0];

                        if (page != null) {
                            foreach (var image in page.ImagesInfo)
                                page.RemoveImage(image);

                            // Rendering works on a loaded document, so the edited copy is written
                            // to a stream and read back as one.
                            using (MemoryStream outputStream = new MemoryStream()) {
                                document.Save(outputStream);
                                using (var ldoc = new PdfLoadedDocument(outputStream)) {
                                    bitmap = ldoc.ExportAsImage(0, 150, 150);
                                    ldoc.Close(true);

                                }
                            }

                        }

                        document.Close(true);
                    }

                }
            }
            catch (Exception ex) {
                _exceptionUtility.LogException(ex, Environment.UserName + ": PdfEditor.GetBitmapFromLoadedPDFWithoutImages()");
            }

            return bitmap;
        }

        /// <summary>
        /// Exports the page from the viewer as a BitmapSource of 840 by 1188 at 150 dpi, encodes it
        /// as PNG and decodes that into a GDI+ Bitmap. This runs on the application dispatcher
        /// because the viewer is a WPF control owned by the UI thread.
        /// </summary>
        private Bitmap GetBitmapFromPDfViewer(int pageIndex) {
            try {
                Bitmap page = null;
                // Invoke blocks until the delegate has finished, so page is already set when it
                // returns; called from the UI thread, the delegate runs inline.
                Application.Current.Dispatcher.Invoke(() => {
                    //Export PdfViewer page as Image
                    var bitmapSource = this.pdfViewerControl1.ExportAsImage(pageIndex, new SizeF(840, 1188), 150, 150, true);

                    if (bitmapSource != null) {
                        var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));

                        using (var outStream = new MemoryStream()) {
                            encoder.Save(outStream);
                            // Copied, because a bitmap read from a stream needs that stream for its
                            // whole life.
                            using (var streamPage = new Bitmap(outStream, true))
                                page = new Bitmap(streamPage);
                        }
                    }
                });
                return page;
            }
            catch (Exception ex) {
                _exceptionUtility.LogException(ex, Environment.UserName + ": PdfEditor.GetBitmapFromPDfViewer()");
                return null;
            }
        }

        public string FilePath { get => _currentFilePath; }
        public bool IsPreApprovalFile { get => _isPreApprovalFile; }

        /// <summary>
        /// Returns the text of the words that lie fully inside rec on the given page, first from
        /// the viewer's text lines with words joined by spaces and, if that finds nothing, from its
        /// text data entries joined without separators. Returns null when no file is open or
        /// neither pass finds text.
        /// </summary>
        public string GetText(int pageIndex, RectangleF rec) {
            if (!IsFileOpen)
                return null;

            var content = ExtractTextByLines(pageIndex, rec);

            if (string.IsNullOrEmpty(content))
                content = ExtractTextByTextData(pageIndex, rec);

            return content;
        }

        private string ExtractTextByLines(int pageIndex, RectangleF rec) {// Get the content from PdfEditor
            try {
                this.pdfViewerControl1.ExtractText(pageIndex, out TextLines lines);
                if (lines != null) {
                    // Lines touching rec are kept first; of their words, only those whose bounds
                    // fit inside rec are taken, so a partly covered word is dropped.
                    var inters = lines.Where(t => rec.IntersectsWith(t.Bounds));
                    var words = new List<TextWord>();
                    foreach (var item in inters.SelectMany(t => t.WordCollection))
                        if (IsFullyIntersected(item.Bounds, rec))
                            words.Add(item);
                    var text = string.Join(" ", words.Select(t => t.Text));
                    // Whitespace-only text counts as nothing found, so GetText moves on to the
                    // text data pass.
                    if (!string.IsNullOrEmpty(text?.Trim()))
                        return text;
                }
            }
            catch (Exception ex) {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.ExtractTextByLines()");
            }

            return null;
        }

        private string ExtractTextByTextData(int pageIndex, RectangleF rec) {
            try {
                this.pdfViewerControl1.ExtractText(pageIndex, out List<TextData> textData);

                if (textData != null) {
                    var inters = textData.Where(t => rec.IntersectsWith(t.Bounds));
                    var words = new List<TextData>();
                    foreach (var item in inters)
                        if (IsFullyIntersected(item.Bounds, rec))
                            words.Add(item);
                    // Text data entries are concatenated without separators, unlike the words in
                    // ExtractTextByLines.
                    var text = string.Join("", words.Select(t => t.Text));
                    if (!string.IsNullOrEmpty(text?.Trim()))
                        return text;
                }
            }
            catch (Exception ex) {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.ExtractTextByTextData()");
            }

            return null;
        }

        /// <summary>
        /// Treats text as inside rec when clipping its box to rec keeps the full width exactly and
        /// the height within 0.5 of the original. Example: a 40 by 10 box cut by 0.3 at the bottom
        /// keeps height 9.7, inside (9.5, 10.5), so true; cut by 1.0 it keeps 9.0, so false. Any
        /// clipping of the width gives false, and with no overlap the empty intersection has width
        /// 0.
        /// </summary>
        private bool IsFullyIntersected(RectangleF text, RectangleF rec) {
            try {
                RectangleF intersection = text;
                intersection.Intersect(rec);
                if (intersection.Width == text.Width && IsInRange(intersection.Height, text.Height - 0.5, text.Height + 0.5))
                    return true;
            }
            catch {
            }
            return false;
        }

        /// <summary>
        /// Both bounds are exclusive: a value equal to min or max is out of range.
        /// </summary>
        private bool IsInRange(float value, double min, double max) {
            if (value > min && value < max)
                return true;
            else
                return false;
        }
        #endregion

        #region Public control methods
        public void FitToHeight() {
            if (!IsFileOpen)
                return;
            // FitPage zooms so a whole page fits in the viewer.
            this.pdfViewerControl1.ZoomMode = ZoomMode.FitPage;
        }

        /// <summary>
        /// Determines the visible page from top to bottom
        /// </summary>
        /// <returns></returns>
        public int DetermineVisiblePage() {
            // Zero-based index of the viewer's current page, or -1 when no file is open.
            int pageNr = -1;
            if (IsFileOpen) {
                pageNr = this.pdfViewerControl1.CurrentPage - 1;
            }

            return pageNr;
        }

        /// <summary>
        /// Remove a single page from the document
        /// </summary>
        public async void RemovePage(int index) {
            // The document must keep at least one page: with more than one page the page is
            // removed, which raises PageRemoved and may reset the section; on the last page the
            // user is offered deletion of the whole file instead.
            if (this.pdfViewerControl1.PageCount > 1) this.pdfViewerControl1.PageOrganizer.RemoveAt(index);
            else {
                var result = await _dialogService.ShowConfirmation("Seite/Dokument löschen", "Die letzte Seite kann nicht entfernt werden! Möchten Sie das Dokument löschen?");

                if (result) DeleteFile();
            }
        }

        /// <summary>
        /// Closes the file first, which also broadcasts DocumentClosed, and then deletes the file
        /// at the stored path.
        /// </summary>
        private void DeleteFile() {
            CloseFile();

            File.Delete(_currentFilePath);
        }

        public void SetZoom(int factor) {
            // factor is a percentage, e.g. 120 for 120 %.
            this.pdfViewerControl1.ZoomTo(factor);
        }

        /// <summary>
        /// Hides the stamp and sticky note tools of the toolbar
        /// </summary>
        public void HideNotWorkingAnnotations() {
            // Template parts are looked up by name; when the toolbar or a button cannot be found,
            // nothing is hidden.
            var part_Toolbar = this.pdfViewerControl1.Template.FindName("PART_Toolbar", this.pdfViewerControl1) as DocumentToolbar;

            if (part_Toolbar != null) {
                ToggleButton toolButton = (ToggleButton)part_Toolbar.Template.FindName("PART_Stamp", part_Toolbar);
                if (toolButton != null)
                    toolButton.Visibility = Visibility.Collapsed;

                toolButton = (ToggleButton)part_Toolbar.Template.FindName("PART_StickyNote", part_Toolbar);
                if (toolButton != null)
                    toolButton.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Pdf Viewer Adapter
        public int PageCount => this.pdfViewerControl1.PageCount;

        /// <summary>
        /// Returns true if a file is loaded into the control
        /// </summary>
        public bool IsFileOpen {
            get { return this.pdfViewerControl1.LoadedDocument != null; }
        }

        /// <summary>
        /// Returns true if there are changes in the loaded document
        /// </summary>
        public bool HasChanges {
            // SaveFile and Window_Closing rely on this to do nothing when no document is loaded,
            // even if the edited flag is set.
            get { return this.IsDocumentEdited && this.IsFileOpen; }
        }

        /// <summary>
        /// Zero-based page indices of the marked section; they are 0..0 after a close.
        /// </summary>
        public int SectionFirstPage { get; private set; }
        public int SectionLastPage { get; private set; }

        /// <summary>
        /// Get the zoom factor that is currently applied to the drawing area, as a percentage.
        /// </summary>
        public int ZoomFactor {
            // A percentage, e.g. 100 for unscaled pages.
            get { return this.pdfViewerControl1.ZoomPercentage; }
        }

        public bool IsDocumentEdited {
            get {
                return (bool)GetValue(IsDocumentEditedProperty);
            }
            set {
                SetValue(IsDocumentEditedProperty, value);
            }
        }

        public bool PageSelectionEnabled {
            get {
                return (bool)GetValue(PageSelectionEnabledProperty);
            }
            set {
                SetValue(PageSelectionEnabledProperty, value);

                // Only switching on resets the toolbar; switching off leaves it as it is.
                if (value == true) UpdateToolButtons();
            }
        }

        public bool AreaSelectionEnabled {
            get {
                return (bool)GetValue(AreaSelectionEnabledProperty);
            }
            set {
                SetValue(AreaSelectionEnabledProperty, value);

                if (value == true) UpdateToolButtons();
            }
        }
        #endregion

        #region Event Members
        public event EventHandler<FirstLastPageSelectedEventArgs> FirstLastPageSelected;

        /// <summary>
        /// Raises FirstLastPageSelected with the current section; the handler is copied to a local
        /// first so an unsubscribe between the null check and the call cannot leave it null.
        /// </summary>
        internal virtual void OnFirstLastPageSelected() {
            FirstLastPageSelectedEventArgs e = new FirstLastPageSelectedEventArgs();

            e.FirstPage = this.SectionFirstPage;
            e.LastPage = this.SectionLastPage;

            EventHandler<FirstLastPageSelectedEventArgs> eh = this.FirstLastPageSelected;
            if (eh != null) {
                eh(this, e);
            }
        }


        public event EventHandler<AreaSelectedEventArgs> AreaSelected;

        /// <summary>
        /// Saves pending edits without a dialog before raising AreaSelected, so handlers find the
        /// file on disk with the changes. A null rectangle means a whole-page selection. Because
        /// the method is async void, its caller continues before the save and the event have
        /// finished.
        /// </summary>
        internal virtual async void OnAreaSelected(int pageIndex, Rect? rectangle, string customValues = null) {
            AreaSelectedEventArgs e = new AreaSelectedEventArgs();

            e.PageNr = pageIndex;
            e.Rectangle = rectangle;
            // Zoom is passed as a fraction: 150 % becomes 1.5.
            e.ZoomFactor = this.pdfViewerControl1.ZoomPercentage / 100.0;
            e.CustomValues = customValues;

            await this.SaveFile(showController: false);
            EventHandler<AreaSelectedEventArgs> eh = this.AreaSelected;
            if (eh != null) {
                eh(this, e);
            }
        }
        #endregion

        #region Routed Events Handler
        /// <summary>
        /// Sets the current page as first page index
        /// </summary>
        public void SetFirstPage_Click(object sender, RoutedEventArgs e) {
            // CurrentPage is one-based, so 1 is subtracted to get the page index.
            this.SetFirstPageTag(this.pdfViewerControl1.CurrentPage - 1);
        }

        /// <summary>
        /// Sets the current page as last page index
        /// </summary>
        public void SetLastPage_Click(object sender, RoutedEventArgs e) {
            SetLastPageTag(this.pdfViewerControl1.CurrentPage - 1);
        }

        /// <summary>
        /// Removes the current page from the document
        /// </summary>
        public void RemovePage_Click(object sender, RoutedEventArgs e) {
            // A CurrentPage of 0 is skipped, so no index of -1 reaches RemovePage.
            if (this.pdfViewerControl1.CurrentPage > 0)
                this.RemovePage(this.pdfViewerControl1.CurrentPage - 1);
        }


        /// <summary>
        /// PreviewKeyDown event handler
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Ctrl+0 fits the page, Ctrl+E and Ctrl+L mark the current page as first or last,
            // Ctrl+Delete removes it, and Ctrl+plus or Ctrl+1 and Ctrl+minus step the zoom by 20,
            // e.g. 100 % to 120 %. Modifiers must equal Control exactly, so combinations with
            // Shift or Alt are ignored.
            if ((e.Key == Key.D0 || e.Key == Key.NumPad0) && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                this.FitToHeight();
            else if (e.Key == Key.E && e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                this.SetFirstPageTag(this.pdfViewerControl1.CurrentPage - 1);
            }
            else if (e.Key == Key.L && e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                this.SetLastPageTag(this.pdfViewerControl1.CurrentPage - 1);
            }
            else if (e.Key == Key.Delete && e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                this.RemovePage(this.pdfViewerControl1.CurrentPage - 1);
            }
            else if ((e.Key == Key.Add || e.Key == Key.OemPlus || e.Key == Key.D1) && e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                if (IsFileOpen && this.pdfViewerControl1.ZoomPercentage < 400)
                    SetZoom(this.pdfViewerControl1.ZoomPercentage + 20);
            }
            else if ((e.Key == Key.Subtract || e.Key == Key.OemMinus) && e.KeyboardDevice.Modifiers == ModifierKeys.Control) {
                if (IsFileOpen && this.pdfViewerControl1.ZoomPercentage > 10)
                    SetZoom(pdfViewerControl1.ZoomPercentage - 20);
            }
        }

        /// <summary>
        /// Set once the prompt has been handled, so the Close call made from Window_Closing passes
        /// through; that next Closing resets it to false.
        /// </summary>
        bool alreadyAskSaving = false;
        /// <summary>
        /// Ask for saving 
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e) {
            if (HasChanges && !alreadyAskSaving) {
                e.Cancel = true;
                bool result = await _dialogService.ShowConfirmation("Änderungen speichern", "Das PDF Dokument wurde geändert. Möchten Sie die Änderungen jetzt speichern?");

                try {
                    if (result) await this.SaveFile(showController: true);
                }
                catch (Exception ex) {
                    _exceptionUtility.LogException(ex, Environment.UserName + ": PdfEditor.WindowClosing()");
                    string msg = ex is ApplicationException ? ex.Message : "Ein unbekannter Fehler ist aufgetreten";
                    await _dialogService.ShowError("Fehler beim Speichern", msg, 0, true);
                    return;
                }
                alreadyAskSaving = true;

                //Close Viewer-Window
                if (_dialogService.MainWindow != null)
                    ((Window)_dialogService.MainWindow).Close();
                else
                    Application.Current.Shutdown();
            }
            else
                alreadyAskSaving = false;

            // In the pass that asks the user, Cancel is still true here, so the font settings are
            // stored only when the window really closes.
            if (!e.Cancel)
                await SavePdfViewerLastValuesAsync();
        }
        #endregion

        #region Event Handler
        private void PdfViewerControl1_ErrorOccurred(object sender, ErrorOccurredEventArgs args) {
            _exceptionUtility?.LogException(args.Exception, Environment.UserName + "PdfEditor.PdfViewerControl1_ErrorOccurred()");
        }

        /// <summary>
        /// When the section end lies past the new last page, the section is reset to the whole
        /// document if the SelectAllPages setting is on or the file is a pre-approval file, and to
        /// the first page otherwise. Example: 5 pages, section 3..4, one page removed leaves 4
        /// pages, and 4 &gt; 3 gives 0..3 or 0..0. Each setter raises FirstLastPageSelected, so
        /// listeners are notified twice.
        /// </summary>
        private void PdfViewerControl1_PageRemoved(object sender, PageRemovedEventArgs e) {
            if (this.SectionLastPage > this.PageCount - 1) {
                //Select the whole document.
                if ((this._settings != null && this._settings.SelectAllPages == true) || this._isPreApprovalFile) {
                    this.SetFirstPageTag(0);
                    this.SetLastPageTag(this.PageCount - 1);
                }
                else {
                    //Select only the first page. Selecting the whole document is the default behavior.
                    this.SetFirstPageTag(0);
                    this.SetLastPageTag(0);
                }
            }
        }

        private void PdfViewerControl1_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Ctrl+V inside a free-text annotation box is forwarded to that box's Paste.
            var tb = e.OriginalSource as FreeTextAnnotationTextBox;

            if (tb != null && e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
                tb.Paste();
            else if (this.pdfViewerControl1?.LoadedDocument == null && (e.Key == Key.Escape))
                e.Handled = true; //LoadDocument dialog opens unlimited because of the pdf-folder referrence
        }

        /// <summary>
        /// With page selection on, a click raises AreaSelected for the current page with no
        /// rectangle; otherwise, with area selection on, the click is converted from pixels to
        /// points and alternately starts and finishes a selection box. Page selection takes
        /// precedence when both are on.
        /// </summary>
        private void PdfViewerControl1_PageClicked(object sender, PageClickedEventArgs args) {
            try {
                if (this.PageSelectionEnabled)
                    this.OnAreaSelected(this.pdfViewerControl1.CurrentPage - 1, null);
                else if (this.AreaSelectionEnabled) {
                    var position = new PointF((float)args.Position.X, (float)args.Position.Y);
                    var unitConverter = new PdfUnitConvertor();
                    // The converter turns pixels into PDF points, e.g. 96 px become 72 pt at 96
                    // dpi.
                    position = unitConverter.ConvertFromPixels(position, PdfGraphicsUnit.Point);

                    if (!this.mouseDown)
                        this.StartArrowSelection(position);
                    else
                        this.FinishArrowSelection(position);
                }
            }
            catch (Exception ex) {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.PdfViewerControl1_PageClicked()");
            }
        }

        /// <summary>
        /// Subscribed only between the two clicks of an area selection; it handles moves while the
        /// pointer is over the box itself and resizes it against the pointer's position in the
        /// viewer.
        /// </summary>
        private void SelectionBox_MouseMove(object sender, MouseEventArgs e) {
            try {
                if (!this.AreaSelectionEnabled || !this.mouseDown)
                    return;

                Point mousePos = e.GetPosition(this.pdfViewerControl1);
                this.MoveMouse(mousePos);
            }
            catch (Exception ex) {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.SelectionBox_MouseMove()");
            }
        }

        /// <summary>
        /// The page-level counterpart of SelectionBox_MouseMove, subscribed and unsubscribed with
        /// it.
        /// </summary>
        private void PdfViewerControl1_PageMouseMove(object sender, PageMouseMoveEventArgs args) {
            try {
                if (!this.AreaSelectionEnabled || !this.mouseDown)
                    return;

                Point mousePos = Mouse.GetPosition(this.pdfViewerControl1);
                this.MoveMouse(mousePos);
            }
            catch (Exception ex) {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.PdfViewerControl1_PageMouseMove()");
            }
        }

        /// <summary>
        /// Applies the stored font settings again to each newly loaded document.
        /// </summary>
        private async void PdfViewerControl1_DocumentLoaded(object sender, EventArgs args) {
            await InitializeAnnotationSettingsAsync();
        }

        private void rtfNews_RequestNavigate(object obj, RequestNavigateEventArgs args) {
            // Only absolute http, https and mailto links from the news document are opened through
            // the shell; any other link is ignored.
            if (!String.IsNullOrWhiteSpace(args?.Hyperlink?.NavigationLink)
                && Uri.TryCreate(args.Hyperlink.NavigationLink, UriKind.Absolute, out Uri link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps || link.Scheme == Uri.UriSchemeMailto))
                Process.Start(new ProcessStartInfo(args.Hyperlink.NavigationLink) { UseShellExecute = true });
        }

        private async void PdfViewerControl1_DocumentUnloaded(object sender, EventArgs e) {
            await LoadNewsAsync();
        }

        /// <summary>
        /// Bytes of the last news document loaded into rtfNews, kept so an unchanged download is
        /// not loaded again.
        /// </summary>
        private byte[] _previousDocxNewsData = null;
        /// <summary>
        /// Downloads the news document on a worker thread and loads it into rtfNews as Docx only
        /// when the bytes differ from the last load; failures are logged and the previous content
        /// stays. Afterwards OverridesDocumentBackground is set to true only when the document is
        /// missing or empty.
        /// </summary>
        private async Task LoadNewsAsync() {
            try {
                byte[] docxData = null;
                using (WebClient webClient = new WebClient())
                    docxData = await Task.Run(() => webClient.DownloadData(new Uri("https://updates.example/bulletin.docx")));

                int docxLength = docxData?.Length ?? 0;
                int prevLength = _previousDocxNewsData?.Length ?? 0;
                // An empty download leaves the previous content; the length check spares the
                // byte-by-byte comparison when sizes differ.
                if (docxLength > 0 && (docxLength != prevLength || !docxData.SequenceEqual(_previousDocxNewsData))) {
                    _previousDocxNewsData = docxData;
                    using (MemoryStream inputStream = new MemoryStream()) {
                        await inputStream.WriteAsync(docxData, 0, docxData.Length);

                        // Writing left the stream at its end, so it is rewound before loading.
                        inputStream.Position = 0;
                        await rtfNews.LoadAsync(inputStream, FormatType.Docx);
                    }
                }
            }
            catch (Exception ex) {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.LoadNews()");
            }

            try {
                // A document whose start and end positions coincide counts as empty.
                if (rtfNews.Document != null && !rtfNews.Document.DocumentStart.IsAtSamePosition(rtfNews.Document.DocumentEnd))
                    rtfNews.OverridesDocumentBackground = false;
                else
                    rtfNews.OverridesDocumentBackground = true;
            }
            catch (Exception ex) {
                _exceptionUtility?.LogException(ex, Environment.UserName + ": PdfEditor.LoadNews() -> Set DocumentBackground");
            }
        }

        private async Task InitializeAnnotationSettingsAsync() {
            //should not happen but safe is safe :)
            try {
                // With no settings service a completed null task is awaited, and a null result
                // falls back to a default FreeTextAnnotationSettings, so font size and colour
                // always get a value.
                var setting = await (_settings?.GetFreeTextAnnotationSettingsAsync() ?? Task.FromResult<Settings.FreeTextAnnotationSettings>(null)) ?? new Settings.FreeTextAnnotationSettings();
                this.pdfViewerControl1.FreeTextAnnotationSettings.FontSize = setting.FontSize;
                this.pdfViewerControl1.FreeTextAnnotationSettings.FontColor = setting.FontColor;
            }
            catch (Exception ex) {
                _exceptionUtility.LogException(ex, Environment.UserName + ": PdfEditor.InitializeAnnotationSettings()");
            }
        }

        private async Task SavePdfViewerLastValuesAsync() {
            try {
                // Stores the current annotation font size and colour only when a settings service,
                // the viewer's annotation settings and a loaded document all exist.
                if (this._settings != null && this.pdfViewerControl1?.FreeTextAnnotationSettings != null && this.pdfViewerControl1.LoadedDocument != null) {
                    var item = new Settings.FreeTextAnnotationSettings(
                                         this.pdfViewerControl1.FreeTextAnnotationSettings.FontSize,
                                         this.pdfViewerControl1.FreeTextAnnotationSettings.FontColor);

                    await _settings.SaveFreeTextAnnotationSettingsAsync(item);
                }
            }
            catch (Exception ex) {
                _exceptionUtility.LogException(ex, Environment.UserName + ": PdfEditor.SavePdfViewerLastValues()");
            }
        }
        #endregion

        #region Event Handler Helper
        /// <summary>
        /// Unchecks the annotation tools and checks the select tool, leaving the viewer in its
        /// selection tool.
        /// </summary>
        private void UpdateToolButtons() {
            UnselectAllToggleButton();

            var part_Toolbar = this.pdfViewerControl1.Template.FindName("PART_Toolbar", this.pdfViewerControl1) as DocumentToolbar;

            ToggleButton part_SelectionTool = part_Toolbar?.Template.FindName("PART_SelectTool", part_Toolbar) as ToggleButton;

            if (part_SelectionTool != null)
                part_SelectionTool.IsChecked = true;
        }

        private void UnselectAllToggleButton() {
            // PART_SelectTool is not in this list; UpdateToolButtons checks it afterwards.
            var ToolbarItems = new List<string>() { "PART_StickyNote", "PART_Ink", "PART_Highlight", "PART_Underline", "PART_Strikethrough", "PART_Shapes", "PART_Fill", "PART_FreeText", "PART_Stamp" };

            var part_Toolbar = this.pdfViewerControl1.Template.FindName("PART_Toolbar", this.pdfViewerControl1) as DocumentToolbar;
            if (part_Toolbar == null)
                return;

            foreach (var item in ToolbarItems) {
                ToggleButton toolbarItem = part_Toolbar?.Template.FindName(item, part_Toolbar) as ToggleButton;

                if (toolbarItem != null)
                    toolbarItem.IsChecked = false;
            }
        }

        /// <summary>
        /// Disables text selection, subscribes both move handlers and shows a zero-size box at the
        /// pointer. Both positions of the click are kept: the converted point for the reported
        /// rectangle and the viewer-relative pointer position for drawing the box.
        /// </summary>
        private void StartArrowSelection(PointF point) {
            this.pdfViewerControl1.IsTextSelectionEnabled = false;
            this.pdfViewerControl1.PageMouseMove += PdfViewerControl1_PageMouseMove;
            this.selectionBox.MouseMove += SelectionBox_MouseMove;

            this.mouseDown = true;
            this.mouseDownPagePos = point;
            Point mouseDownPos = Mouse.GetPosition(this.pdfViewerControl1);
            this.mouseDownPos = mouseDownPos;

            Canvas.SetLeft(this.selectionBox, mouseDownPos.X);
            Canvas.SetTop(this.selectionBox, mouseDownPos.Y);
            this.selectionBox.Width = 0.0;
            this.selectionBox.Height = 0.0;
            this.selectionBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unsubscribes the move handlers and builds the rectangle from the smaller start and end
        /// coordinate on each axis, in points, with width and height taken from the drawn box
        /// converted from pixels. Example: start (200, 300) pt and end (100, 350) pt give origin
        /// (100, 300); a box 134 px wide becomes 100.5 pt at 96 dpi. The box is hidden and text
        /// selection restored only after OnAreaSelected returns, which happens before its save
        /// finishes.
        /// </summary>
        private void FinishArrowSelection(PointF point) {
            this.pdfViewerControl1.PageMouseMove -= PdfViewerControl1_PageMouseMove;
            this.selectionBox.MouseMove -= SelectionBox_MouseMove;

            this.mouseDown = false;

            var unitConverter = new PdfUnitConvertor();
            double width = unitConverter.ConvertFromPixels((float)this.selectionBox.Width, PdfGraphicsUnit.Point);
            double height = unitConverter.ConvertFromPixels((float)this.selectionBox.Height, PdfGraphicsUnit.Point);

            double x;
            double y;
            if (this.mouseDownPagePos.X > point.X) {
                x = point.X;
            }
            else {
                x = this.mouseDownPagePos.X;
            }

            if (this.mouseDownPagePos.Y > point.Y) {
                y = point.Y;
            }
            else {
                y = this.mouseDownPagePos.Y;
            }

            this.OnAreaSelected(this.pdfViewerControl1.CurrentPage - 1, new Rect(x, y, width, height));

            this.selectionBox.Visibility = Visibility.Collapsed;
            this.pdfViewerControl1.IsTextSelectionEnabled = true;
        }

        /// <summary>
        /// Stretches the box between the first click and the pointer in whichever direction the
        /// pointer moved, with left and top set 1 px before that corner. Example: start x 50 and
        /// pointer x 30 give left 29 and width 20.
        /// </summary>
        private void MoveMouse(Point mousePos) {
            if (this.mouseDownPos.X < mousePos.X) {
                Canvas.SetLeft(this.selectionBox, this.mouseDownPos.X - 1.0);
                this.selectionBox.Width = mousePos.X - this.mouseDownPos.X;
            }
            else {
                Canvas.SetLeft(this.selectionBox, mousePos.X - 1.0);
                this.selectionBox.Width = this.mouseDownPos.X - mousePos.X;
            }

            if (this.mouseDownPos.Y < mousePos.Y) {
                Canvas.SetTop(this.selectionBox, this.mouseDownPos.Y - 1.0);
                this.selectionBox.Height = mousePos.Y - this.mouseDownPos.Y;
            }
            else {
                Canvas.SetTop(this.selectionBox, mousePos.Y - 1.0);
                this.selectionBox.Height = this.mouseDownPos.Y - mousePos.Y;
            }
        }
        #endregion
#pragma warning restore CS0169
#pragma warning restore CS0414
    }
}
