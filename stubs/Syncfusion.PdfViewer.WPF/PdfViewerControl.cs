// Stands in for Syncfusion's WPF PDF viewer (Syncfusion.Windows.PdfViewer, assembly Syncfusion.PdfViewer.WPF),
// which no registry serves. A plain WPF control with the members the PDF editor uses: it holds the document as the
// Syncfusion.Pdf replacement's PdfLoadedDocument, shows its pages rendered by Docnet.Core, reads their words with
// PdfPig and removes pages through that document. The annotation toolbar of the original is not rebuilt
// (its template has no PART_Toolbar).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Docnet.Core;
using Docnet.Core.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace Syncfusion.Windows.PdfViewer
{
    public enum ZoomMode { Default, FitPage, FitWidth }

    public class ToolbarSettings { public bool ShowFileTools { get; set; } = true; }

    public class FormSettings { public bool IsIconVisible { get; set; } = true; }

    public class FreeTextAnnotationSettings
    {
        public int FontSize { get; set; } = 12;

        public System.Windows.Media.Color FontColor { get; set; } = Colors.Black;
    }

    public class ErrorOccurredEventArgs : EventArgs { public Exception Exception { get; set; } }

    public class PageClickedEventArgs : EventArgs { public Point Position { get; set; } }

    public class PageMouseMoveEventArgs : EventArgs { public Point Position { get; set; } }

    public class PageRemovedEventArgs : EventArgs { public int PageIndex { get; set; } }

    public class DocumentToolbar : Control { }

    public class FreeTextAnnotationTextBox : TextBox { }

    public static class LocalizationManager
    {
        /// <summary>
        /// Ignores both arguments in this stub, while Syncfusion's viewer takes its displayed
        /// strings from the given resources.
        /// </summary>
        public static void SetResources(Assembly assembly, string baseName) { }
    }

    public class PageOrganizer
    {
        private readonly PdfViewerControl _viewer;

        internal PageOrganizer(PdfViewerControl viewer) { _viewer = viewer; }

        public void RemoveAt(int index) => _viewer.RemovePage(index);
    }

    public class PdfViewerControl : ContentControl
    {
        public static readonly DependencyProperty IsDocumentEditedProperty =
            DependencyProperty.Register(nameof(IsDocumentEdited), typeof(bool), typeof(PdfViewerControl));

        private const double PixelsPerPoint = 96d / 72d;
        private readonly ScrollViewer _scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly StackPanel _pages = new StackPanel();
        private int _zoom = 100;

        public PdfViewerControl()
        {
            PageOrganizer = new PageOrganizer(this);
            _scroll.Content = _pages;
            Content = _scroll;
        }

        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;
        public event EventHandler<PageClickedEventArgs> PageClicked;
        public event EventHandler<PageMouseMoveEventArgs> PageMouseMove;
        public event EventHandler<PageRemovedEventArgs> PageRemoved;
        public event EventHandler<EventArgs> DocumentLoaded;
        public event EventHandler<EventArgs> DocumentUnloaded;

        /// <summary>
        /// These settings, like IsTextSelectionEnabled, are stored but never read by this stub, so
        /// they change nothing on screen, unlike in Syncfusion's viewer.
        /// </summary>
        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();
        public FormSettings FormSettings { get; } = new FormSettings();
        public FreeTextAnnotationSettings FreeTextAnnotationSettings { get; } = new FreeTextAnnotationSettings();
        public PageOrganizer PageOrganizer { get; }
        public PdfLoadedDocument LoadedDocument { get; private set; }
        public int MaximumZoomPercentage { get; set; } = 400;
        public int MinimumZoomPercentage { get; set; } = 10;
        public int ZoomPercentage => _zoom;
        public bool IsTextSelectionEnabled { get; set; } = true;
        public int PageCount => LoadedDocument?.Pages.Count ?? 0;

        public bool IsDocumentEdited
        {
            get => (bool)GetValue(IsDocumentEditedProperty);
            set => SetValue(IsDocumentEditedProperty, value);
        }

        /// <summary>The page (1-based) at the top of the view.</summary>
        public int CurrentPage
        {
            get
            {
                double top = 0;
                for (int i = 0; i < _pages.Children.Count; i++)
                {
                    top += ((FrameworkElement)_pages.Children[i]).ActualHeight * _zoom / 100d;
                    if (top > _scroll.VerticalOffset) return i + 1;
                }
                return PageCount;
            }
        }

        /// <summary>
        /// Only FitPage has an effect here, and only once, from the current heights; FitWidth and
        /// Default are ignored, whereas Syncfusion's viewer applies each mode. Example: a view 900
        /// pixels high over a first page 1100 pixels high gives ZoomTo(81).
        /// </summary>
        public ZoomMode ZoomMode
        {
            set
            {
                if (value == ZoomMode.FitPage && _pages.Children.Count > 0 && _scroll.ActualHeight > 0)
                    ZoomTo((int)(100 * _scroll.ActualHeight / ((FrameworkElement)_pages.Children[0]).ActualHeight));
            }
        }

        public async Task LoadAsync(string path)
        {
            try
            {
                LoadedDocument = await Task.Run(() => new PdfLoadedDocument(path));
                Render();
                IsDocumentEdited = false;
                DocumentLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs { Exception = ex });
            }
        }

        public void Unload(bool dispose)
        {
            if (LoadedDocument == null) return;
            if (dispose) LoadedDocument.Close(true);
            LoadedDocument = null;
            _pages.Children.Clear();
            DocumentUnloaded?.Invoke(this, EventArgs.Empty);
        }

        public void ScrollTo(double offset) => _scroll.ScrollToVerticalOffset(offset);

        public void ZoomTo(int percentage)
        {
            _zoom = Math.Max(MinimumZoomPercentage, Math.Min(MaximumZoomPercentage, percentage));
            _pages.LayoutTransform = new ScaleTransform(_zoom / 100d, _zoom / 100d);
        }

        /// <summary>
        /// size and keepAspectRatio are ignored in this stub: the page is rendered at dpiX/72
        /// pixels per point in both directions and dpiY only labels the bitmap, whereas
        /// Syncfusion's viewer scales the image to the given size.
        /// </summary>
        public BitmapSource ExportAsImage(int pageIndex, SizeF size, float dpiX, float dpiY, bool keepAspectRatio)
        {
            var (bgra, width, height) = RenderPage(Snapshot(), pageIndex, dpiX / 72d);
            return BitmapSource.Create(width, height, dpiX, dpiY, PixelFormats.Bgra32, null, bgra, width * 4);
        }

        /// <summary>The words of a page, line by line, in points from the page's top left.</summary>
        public string ExtractText(int pageIndex, out TextLines lines)
        {
            lines = new TextLines();
            using (var document = UglyToad.PdfPig.PdfDocument.Open(Snapshot()))
            {
                var page = document.GetPage(pageIndex + 1);
                foreach (var line in page.GetWords().GroupBy(w => Math.Round(w.BoundingBox.Bottom)).OrderByDescending(g => g.Key))
                {
                    var words = line.OrderBy(w => w.BoundingBox.Left).Select(w => new TextWord { Text = w.Text, Bounds = ToTopLeft(w.BoundingBox, page.Height) }).ToList();
                    lines.Add(new TextLine { WordCollection = words, Bounds = words.Select(w => w.Bounds).Aggregate(RectangleF.Union) });
                }
                return page.Text;
            }
        }

        /// <summary>The letters of a page, in points from the page's top left.</summary>
        public string ExtractText(int pageIndex, out List<TextData> textData)
        {
            using (var document = UglyToad.PdfPig.PdfDocument.Open(Snapshot()))
            {
                var page = document.GetPage(pageIndex + 1);
                textData = page.Letters.Select(l => new TextData { Text = l.Value, Bounds = ToTopLeft(l.GlyphRectangle, page.Height) }).ToList();
                return page.Text;
            }
        }

        internal void RemovePage(int index)
        {
            LoadedDocument.Pages.RemoveAt(index);
            _pages.Children.RemoveAt(index);
            IsDocumentEdited = true;
            PageRemoved?.Invoke(this, new PageRemovedEventArgs { PageIndex = index });
        }

        private static RectangleF ToTopLeft(UglyToad.PdfPig.Core.PdfRectangle box, double pageHeight) =>
            new RectangleF((float)box.Left, (float)(pageHeight - box.Top), (float)box.Width, (float)box.Height);

        private byte[] Snapshot()
        {
            using (var stream = new MemoryStream())
            {
                LoadedDocument.Save(stream);
                return stream.ToArray();
            }
        }

        private static (byte[], int, int) RenderPage(byte[] pdf, int pageIndex, double scale)
        {
            using (var reader = DocLib.Instance.GetDocReader(pdf, new PageDimensions(scale)))
            using (var page = reader.GetPageReader(pageIndex))
            {
                return (page.GetImage(RenderFlags.RenderAnnotations), page.GetPageWidth(), page.GetPageHeight());
            }
        }

        private void Render()
        {
            _pages.Children.Clear();
            var pdf = Snapshot();
            for (int i = 0; i < PageCount; i++)
            {
                var (bgra, width, height) = RenderPage(pdf, i, PixelsPerPoint);
                var image = new Image { Source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, bgra, width * 4), Margin = new Thickness(0, 0, 0, 8) };
                image.MouseLeftButtonDown += (s, e) => PageClicked?.Invoke(this, new PageClickedEventArgs { Position = e.GetPosition(image) });
                image.MouseMove += (s, e) => PageMouseMove?.Invoke(this, new PageMouseMoveEventArgs { Position = e.GetPosition(image) });
                _pages.Children.Add(image);
            }
        }
    }
}
