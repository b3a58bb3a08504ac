// Stands in for Syncfusion.Pdf (document model: PdfDocument, pages, document information) over PDFsharp 6.2.4.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Sharp = PdfSharp.Pdf;

namespace Syncfusion.Pdf
{
    public abstract class PdfDocumentBase : IDisposable
    {
        private PdfDocumentInformation _information;

        internal abstract Sharp.PdfDocument Target { get; }

        public PdfDocumentInformation DocumentInformation => _information ??= new PdfDocumentInformation(Target.Info);

        public PdfFileStructure FileStructure { get; } = new PdfFileStructure();

        public void ImportPage(PdfLoadedDocument loadedDocument, int pageIndex)
        {
            Target.AddPage(loadedDocument.ImportSource.Pages[pageIndex]);
        }

        public void ImportPage(PdfLoadedDocument loadedDocument, PdfPageBase page)
        {
            ImportPage(loadedDocument, loadedDocument.IndexOf(page));
        }

        internal void AppendAll(PdfLoadedDocument loadedDocument)
        {
            for (int i = 0; i < loadedDocument.Pages.Count; i++)
            {
                ImportPage(loadedDocument, i);
            }
        }

        internal virtual byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                Target.Save(stream, false);
                return stream.ToArray();
            }
        }

        public void Save(string path)
        {
            File.WriteAllBytes(path, ToBytes());
        }

        public void Save(Stream stream)
        {
            var bytes = ToBytes();
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Close(bool completely)
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            Target?.Dispose();
        }
    }

    public class PdfDocument : PdfDocumentBase
    {
        private readonly Sharp.PdfDocument _document = new Sharp.PdfDocument();
        private readonly List<PdfLoadedDocument> _disposeOnClose = new List<PdfLoadedDocument>();
        private PdfCompressionLevel _compression;

        public PdfDocument()
        {
            Pages = new PdfPageCollection(this);
        }

        internal override Sharp.PdfDocument Target => _document;

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();

        public PdfPageCollection Pages { get; }

        /// <summary>PDFsharp keeps imported pages compact itself; there is nothing to switch.</summary>
        public bool EnableMemoryOptimization { get; set; }

        /// <summary>
        /// The chosen level is stored but steers nothing: setting any level turns on best Flate
        /// compression of content streams, whereas Syncfusion compresses at the level it is given.
        /// </summary>
        public PdfCompressionLevel Compression
        {
            get => _compression;
            set
            {
                _compression = value;
                _document.Options.CompressContentStreams = true;
                _document.Options.FlateEncodeMode = Sharp.PdfFlateEncodeMode.BestCompression;
            }
        }

        /// <summary>
        /// The options are not read, so OptimizeResources has no effect here, unlike Syncfusion,
        /// which then optimizes resources while merging.
        /// </summary>
        public static void Merge(PdfDocumentBase destination, PdfMergeOptions options, string[] sourcePaths)
        {
            foreach (var path in sourcePaths)
            {
                using (var source = new PdfLoadedDocument(path))
                {
                    destination.AppendAll(source);
                }
            }
        }

        public void ImportPageRange(PdfLoadedDocument loadedDocument, int startIndex, int endIndex)
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                ImportPage(loadedDocument, i);
            }
        }

        public void Append(PdfLoadedDocument loadedDocument)
        {
            AppendAll(loadedDocument);
        }

        public void DisposeOnClose(PdfLoadedDocument loadedDocument)
        {
            _disposeOnClose.Add(loadedDocument);
        }

        public override void Dispose()
        {
            base.Dispose();
            _disposeOnClose.ForEach(d => d.Dispose());
            _disposeOnClose.Clear();
        }
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument _document;

        internal PdfPageCollection(PdfDocument document)
        {
            _document = document;
        }

        public int Count => _document.Target.PageCount;

        public PdfPageBase this[int index] => new PdfPage(_document.Target.Pages[index]);

        public PdfPage Add()
        {
            var page = new PdfPage(_document.Target.AddPage());
            page.Section.PageSettings = _document.PageSettings;
            return page;
        }
    }

    public abstract class PdfPageBase
    {
        internal PdfPageBase(Sharp.PdfPage page)
        {
            Page = page;
        }

        internal Sharp.PdfPage Page { get; }

        public SizeF Size => new SizeF((float)Page.Width.Point, (float)Page.Height.Point);

        public PdfGraphics Graphics => new PdfGraphics(this);

        public PdfLoadedAnnotationCollection Annotations => new PdfLoadedAnnotationCollection(this);

        internal PdfLoadedDocument Owner { get; set; }

        public PdfTemplate CreateTemplate()
        {
            return new PdfTemplate(Owner.OriginalBytes, Owner.OriginalIndexOf(this));
        }

        /// <summary>The image XObjects that the page's resources hold.</summary>
        public Exporting.PdfImageInfo[] ImagesInfo
        {
            get
            {
                var list = new List<Exporting.PdfImageInfo>();
                var xObjects = Page.Resources.Elements.GetDictionary("/XObject");
                foreach (var name in xObjects?.Elements.Keys ?? new string[0])
                {
                    if (xObjects.Elements.GetDictionary(name)?.Elements.GetName("/Subtype") == "/Image")
                    {
                        list.Add(new Exporting.PdfImageInfo(name));
                    }
                }
                return list.ToArray();
            }
        }

        /// <summary>Drops the drawing of the image from the page content.</summary>
        public void RemoveImage(Exporting.PdfImageInfo imageInfo)
        {
            var content = PdfSharp.Pdf.Content.ContentReader.ReadContent(Page);
            var kept = new PdfSharp.Pdf.Content.Objects.CSequence();
            foreach (var item in content)
            {
                if (!(item is PdfSharp.Pdf.Content.Objects.COperator op && op.OpCode.Name == "Do"
                      && op.Operands.Count == 1 && op.Operands[0].ToString() == imageInfo.Name))
                {
                    kept.Add(item);
                }
            }
            Page.Contents.ReplaceContent(kept);
        }

        /// <summary>The page's embedded images, read by PdfPig.</summary>
        public Image[] ExtractImages()
        {
            var images = new List<Image>();
            using (var document = UglyToad.PdfPig.PdfDocument.Open(PageBytes()))
            {
                foreach (var image in document.GetPage(1).GetImages())
                {
                    var bytes = image.TryGetPng(out var png) ? png : image.RawBytes.ToArray();
                    images.Add(Image.FromStream(new MemoryStream(bytes)));
                }
            }
            return images.ToArray();
        }

        /// <summary>The page alone as a PDF file.</summary>
        internal byte[] PageBytes()
        {
            using (var single = new PdfDocument())
            {
                single.ImportPage(Owner, this);
                return single.ToBytes();
            }
        }
    }

    public class PdfPage : PdfPageBase
    {
        internal PdfPage(Sharp.PdfPage page) : base(page)
        {
            Section = new PdfSection(this);
        }

        public PdfSection Section { get; }
    }

    public class PdfSection
    {
        private readonly PdfPage _page;
        private PdfPageSettings _pageSettings;

        internal PdfSection(PdfPage page)
        {
            _page = page;
        }

        public PdfPageSettings PageSettings
        {
            get => _pageSettings;
            set
            {
                _pageSettings = value;
                _page.Page.Width = PdfSharp.Drawing.XUnit.FromPoint(value.Size.Width);
                _page.Page.Height = PdfSharp.Drawing.XUnit.FromPoint(value.Size.Height);
            }
        }
    }

    public class PdfPageSettings
    {
        public SizeF Size { get; set; } = PdfPageSize.A4;
    }

    public static class PdfPageSize
    {
        public static readonly SizeF A4 = new SizeF(595, 842);
    }

    public enum PdfCompressionLevel
    {
        Best
    }

    public class PdfMergeOptions
    {
        public bool OptimizeResources { get; set; }
    }

    /// <summary>PDFsharp always writes the whole file; there is no incremental update to switch off.</summary>
    public class PdfFileStructure
    {
        public bool IncrementalUpdate { get; set; }
    }

    public class PdfDocumentInformation
    {
        private readonly Sharp.PdfDocumentInformation _info;

        internal PdfDocumentInformation(Sharp.PdfDocumentInformation info)
        {
            _info = info;
            CustomMetadata = new CustomMetadata(info);
        }

        public string Title { get => _info.Title; set => _info.Title = value; }

        public string Creator { get => _info.Creator; set => _info.Creator = value; }

        /// <summary>PDFsharp writes its own name in front of the given producer.</summary>
        public string Producer
        {
            get => _info.Producer;
            set => _info.Elements.SetString("/Producer", value);
        }

        public CustomMetadata CustomMetadata { get; }
    }

    /// <summary>Custom keys of the document information dictionary.</summary>
    public class CustomMetadata : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Sharp.PdfDocumentInformation _info;

        internal CustomMetadata(Sharp.PdfDocumentInformation info)
        {
            _info = info;
        }

        public bool ContainsKey(string key) => _info.Elements.ContainsKey("/" + key);

        public string this[string key]
        {
            get => _info.Elements.GetString("/" + key);
            set => _info.Elements.SetString("/" + key, value);
        }

        /// <summary>
        /// Every key of the information dictionary is listed, Title, Creator and Producer among
        /// them, while Syncfusion's CustomMetadata holds only the custom entries.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            foreach (var key in _info.Elements.Keys)
            {
                yield return new KeyValuePair<string, string>(key.TrimStart('/'), _info.Elements.GetString(key));
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
