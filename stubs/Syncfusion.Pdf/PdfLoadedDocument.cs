// Stands in for Syncfusion.Pdf.Parsing (loaded documents, pages, form fields) over PDFsharp 6.2.4 and Docnet.Core.
// PDFsharp opens a file once for editing and once more for importing pages; a document changed in memory is
// written out and read again before its pages are imported. "Open and repair" opens like any other file.
// XFDF is read and written by no served package: the annotations file that ExportAnnotations writes is a PDF
// copy that holds the annotations, and ImportAnnotations copies each page's annotations from such a copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Security;
using Sharp = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument : PdfDocumentBase
    {
        private static readonly object RenderLock = new object();
        private readonly string _path;
        private Sharp.PdfDocument _document;
        private Sharp.PdfDocument _importSource;
        private byte[] _bytes;
        private List<Sharp.PdfPage> _originalPages;
        private bool _changed;

        public PdfLoadedDocument(string path) : this(File.ReadAllBytes(path))
        {
            _path = path;
        }

        public PdfLoadedDocument(string path, bool openAndRepair) : this(path)
        {
        }

        public PdfLoadedDocument(Stream stream) : this(ReadAll(stream))
        {
        }

        private PdfLoadedDocument(byte[] bytes)
        {
            Open(bytes);
            Pages = new PdfLoadedPageCollection(this);
        }

        internal override Sharp.PdfDocument Target => _document;

        internal PdfSignature Signature { get; set; }

        public PdfLoadedPageCollection Pages { get; }

        public PdfLoadedForm Form => Catalog.Elements.GetDictionary("/AcroForm") == null ? null : new PdfLoadedForm(this);

        internal Sharp.PdfDictionary Catalog => _document.Internals.Catalog;

        internal byte[] OriginalBytes => _bytes;

        /// <summary>The document as PDFsharp needs it for importing pages, with the changes made so far.</summary>
        internal Sharp.PdfDocument ImportSource
        {
            get
            {
                if (_changed)
                {
                    Snapshot();
                }
                return _importSource ??= Sharp.IO.PdfReader.Open(new MemoryStream(_bytes), Sharp.IO.PdfDocumentOpenMode.Import);
            }
        }

        internal void Changed()
        {
            _changed = true;
            _importSource = null;
        }

        /// <summary>PDFsharp writes a document only once: it is written to memory and read again.</summary>
        private byte[] Snapshot()
        {
            var bytes = base.ToBytes();
            Open(bytes);
            return bytes;
        }

        private void Open(byte[] bytes)
        {
            _bytes = bytes;
            _document = Sharp.IO.PdfReader.Open(new MemoryStream(bytes), Sharp.IO.PdfDocumentOpenMode.Modify);
            _originalPages = _document.Pages.Cast<Sharp.PdfPage>().ToList();
            _importSource = null;
            _changed = false;
        }

        internal int IndexOf(PdfPageBase page)
        {
            return _document.Pages.Cast<Sharp.PdfPage>().ToList().IndexOf(page.Page);
        }

        internal int OriginalIndexOf(PdfPageBase page)
        {
            return _originalPages.IndexOf(page.Page);
        }

        internal override byte[] ToBytes()
        {
            Signature?.Prepare(_document);
            var bytes = base.ToBytes();
            return Signature == null ? bytes : Signature.Sign(bytes);
        }

        /// <summary>Saves over the file the document was loaded from.</summary>
        public void Save()
        {
            // A document loaded from a stream has no path here, so File.WriteAllBytes is given
            // null and throws an ArgumentNullException; Syncfusion writes such a document back to
            // its stream.
            Save(_path);
        }

        public void FlattenAnnotations()
        {
            foreach (PdfLoadedPage page in Pages)
            {
                foreach (var annotation in page.Annotations)
                {
                    annotation.Flatten = true;
                }
            }
        }

        public bool ExportAnnotations(string fileName, AnnotationDataFormat format)
        {
            File.WriteAllBytes(fileName, Snapshot());
            return true;
        }

        public void ImportAnnotations(string fileName, AnnotationDataFormat format)
        {
            var source = Sharp.IO.PdfReader.Open(fileName, Sharp.IO.PdfDocumentOpenMode.Import);
            for (int i = 0; i < Math.Min(source.PageCount, _document.PageCount); i++)
            {
                if (source.Pages[i].Annotations.Count == 0)
                {
                    continue;
                }
                // PDFsharp copies annotations only together with their page: the page is imported,
                // its annotations move to the target page, and the imported page goes again.
                var target = _document.Pages[i];
                var carrier = _document.AddPage(source.Pages[i]);
                var annots = target.Elements.GetArray("/Annots");
                if (annots == null)
                {
                    annots = new Sharp.PdfArray(_document);
                    target.Elements["/Annots"] = annots;
                }
                foreach (var item in carrier.Elements.GetArray("/Annots").Elements)
                {
                    PdfLoadedFormFieldCollection.Resolve(item)?.Elements.SetReference("/P", target);
                    annots.Elements.Add(item);
                }
                carrier.Elements.Remove("/Annots");
                _document.Pages.Remove(carrier);
            }
            Changed();
        }

        /// <summary>Renders the page with Docnet (pdfium) onto white.</summary>
        public Bitmap ExportAsImage(int pageIndex, float dpiX, float dpiY)
        {
            byte[] bgra;
            int width, height;
            lock (RenderLock)
            {
                using (var reader = DocLib.Instance.GetDocReader(_changed ? Snapshot() : _bytes, new PageDimensions(dpiX / 72d)))
                using (var page = reader.GetPageReader(pageIndex))
                {
                    bgra = page.GetImage(RenderFlags.RenderAnnotations);
                    width = page.GetPageWidth();
                    height = page.GetPageHeight();
                }
            }
            for (int i = 0; i < bgra.Length; i += 4)
            {
                var alpha = bgra[i + 3];
                for (int c = 0; c < 3; c++)
                {
                    bgra[i + c] = (byte)(bgra[i + c] * alpha / 255 + 255 - alpha);
                }
                bgra[i + 3] = 255;
            }
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
            bitmap.UnlockBits(data);
            bitmap.SetResolution(dpiX, dpiY);
            return bitmap;
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    public class PdfLoadedPage : PdfPageBase
    {
        internal PdfLoadedPage(Sharp.PdfPage page, PdfLoadedDocument owner) : base(page)
        {
            Owner = owner;
        }
    }

    public class PdfLoadedPageCollection : IEnumerable<PdfPageBase>
    {
        private readonly PdfLoadedDocument _document;

        internal PdfLoadedPageCollection(PdfLoadedDocument document)
        {
            _document = document;
        }

        public int Count => _document.Target.PageCount;

        public PdfPageBase this[int index] => new PdfLoadedPage(_document.Target.Pages[index], _document);

        public void RemoveAt(int index)
        {
            _document.Target.Pages.RemoveAt(index);
            _document.Changed();
        }

        public void Remove(PdfPageBase page)
        {
            _document.Target.Pages.Remove(page.Page);
            _document.Changed();
        }

        public PdfPageBase Insert(int index, SizeF size)
        {
            var page = _document.Target.InsertPage(index);
            page.Width = PdfSharp.Drawing.XUnit.FromPoint(size.Width);
            page.Height = PdfSharp.Drawing.XUnit.FromPoint(size.Height);
            _document.Changed();
            return new PdfLoadedPage(page, _document);
        }

        public IEnumerator<PdfPageBase> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfLoadedForm
    {
        internal PdfLoadedForm(PdfLoadedDocument document)
        {
            Fields = new PdfLoadedFormFieldCollection(document);
        }

        public PdfLoadedFormFieldCollection Fields { get; }
    }

    public class PdfLoadedFormFieldCollection : IEnumerable<PdfLoadedField>
    {
        private readonly PdfLoadedDocument _document;

        internal PdfLoadedFormFieldCollection(PdfLoadedDocument document)
        {
            _document = document;
        }

        private Sharp.PdfArray Array => _document.Catalog.Elements.GetDictionary("/AcroForm").Elements.GetArray("/Fields");

        public IEnumerator<PdfLoadedField> GetEnumerator()
        {
            foreach (var item in Array?.Elements.Select(Resolve).ToList() ?? new List<Sharp.PdfDictionary>())
            {
                // Fields other than signatures come back as plain PdfLoadedField objects, whereas
                // Syncfusion returns a class for each field type, such as text box or check box
                // fields.
                yield return item.Elements.GetName("/FT") == "/Sig" ? new PdfLoadedSignatureField(item) : new PdfLoadedField(item);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Removes the field and its widgets from the form and from every page.</summary>
        public void Remove(PdfLoadedField field)
        {
            RemoveFrom(Array, field.Dictionary);
            var widgets = field.Dictionary.Elements.GetArray("/Kids")?.Elements.Select(Resolve).ToList() ?? new List<Sharp.PdfDictionary>();
            widgets.Add(field.Dictionary);
            foreach (var page in _document.Target.Pages.Cast<Sharp.PdfPage>())
            {
                widgets.ForEach(widget => RemoveFrom(page.Elements.GetArray("/Annots"), widget));
            }
            _document.Changed();
        }

        internal static Sharp.PdfDictionary Resolve(Sharp.PdfItem item)
        {
            return (item as Sharp.Advanced.PdfReference)?.Value as Sharp.PdfDictionary ?? item as Sharp.PdfDictionary;
        }

        internal static void RemoveFrom(Sharp.PdfArray array, Sharp.PdfDictionary dictionary)
        {
            var item = array?.Elements.FirstOrDefault(i => Resolve(i) == dictionary);
            if (item != null)
            {
                array.Elements.Remove(item);
            }
        }
    }

    public class PdfLoadedField
    {
        internal PdfLoadedField(Sharp.PdfDictionary dictionary)
        {
            Dictionary = dictionary;
        }

        internal Sharp.PdfDictionary Dictionary { get; }

        public string Name => Dictionary.Elements.GetString("/T");
    }

    public class PdfLoadedSignatureField : PdfLoadedField
    {
        internal PdfLoadedSignatureField(Sharp.PdfDictionary dictionary) : base(dictionary)
        {
        }
    }
}
