// Stands in for Syncfusion's SfRichTextBoxAdv (assembly Syncfusion.SfRichTextBoxAdv.WPF), which no registry serves.
// It is a plain WPF control with the members the news pane of the PDF editor uses; it reads no DOCX, so the
// pane stays empty (the editor then lets the viewer's background show).
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Controls.RichTextBoxAdv
{
    public enum FormatType { Docx }

    public class TextPosition
    {
        public bool IsAtSamePosition(TextPosition other) => other != null;
    }

    public class DocumentAdv
    {
        public TextPosition DocumentStart { get; } = new TextPosition();

        public TextPosition DocumentEnd { get; } = new TextPosition();
    }

    public class HyperlinkAdv
    {
        public string NavigationLink { get; set; }
    }

    public class RequestNavigateEventArgs : EventArgs
    {
        public HyperlinkAdv Hyperlink { get; set; }
    }

    public class RichTextBoxAdvLocalizationResourceAccessor
    {
        public static RichTextBoxAdvLocalizationResourceAccessor Instance { get; } = new RichTextBoxAdvLocalizationResourceAccessor();

        public void SetResources(Assembly assembly, string baseName) { }
    }

    public class SfRichTextBoxAdv : Control
    {
        public bool IsReadOnly { get; set; }

        public bool OverridesDocumentBackground { get; set; }

        public DocumentAdv Document { get; private set; }

        public event EventHandler<RequestNavigateEventArgs> RequestNavigate;

        public Task LoadAsync(Stream stream, FormatType formatType)
        {
            // No served package lays out DOCX in WPF: the document stays empty.
            Document = new DocumentAdv();
            return Task.CompletedTask;
        }
    }
}
