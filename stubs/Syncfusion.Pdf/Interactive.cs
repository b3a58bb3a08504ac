// Stands in for Syncfusion.Pdf.Interactive (annotations) over PDFsharp 6.2.4 and PdfPig.
// Flattening draws the annotation's normal appearance stream into the page content and removes the annotation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Syncfusion.Pdf.Parsing;
using Sharp = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Interactive
{
    public enum AnnotationDataFormat
    {
        XFdf
    }

    /// <summary>The annotation flags of the PDF format (/F).</summary>
    [Flags]
    public enum PdfAnnotationFlags
    {
        Hidden = 2,
        Print = 4
    }

    public class PdfLoadedAnnotationCollection : IEnumerable<PdfLoadedAnnotation>
    {
        private readonly List<PdfLoadedAnnotation> _annotations;

        internal PdfLoadedAnnotationCollection(PdfPageBase page)
        {
            _annotations = ((IEnumerable<Sharp.PdfItem>)page.Page.Elements.GetArray("/Annots")?.Elements ?? Enumerable.Empty<Sharp.PdfItem>())
                .Select(PdfLoadedFormFieldCollection.Resolve)
                .Where(d => d != null)
                .Select(d => Create(page, d))
                .ToList();
        }

        public int Count => _annotations.Count;

        public IEnumerator<PdfLoadedAnnotation> GetEnumerator() => _annotations.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static PdfLoadedAnnotation Create(PdfPageBase page, Sharp.PdfDictionary dictionary)
        {
            // Subtypes other than /FreeText and /Stamp come back as plain PdfLoadedAnnotation
            // objects, whereas Syncfusion has a class for each annotation type, such as line or
            // text markup annotations.
            switch (dictionary.Elements.GetName("/Subtype"))
            {
                case "/FreeText":
                    return new PdfLoadedFreeTextAnnotation(page, dictionary);
                case "/Stamp":
                    return new PdfLoadedRubberStampAnnotation(page, dictionary);
                default:
                    return new PdfLoadedAnnotation(page, dictionary);
            }
        }
    }

    public class PdfLoadedAnnotation
    {
        private bool _flatten;

        internal PdfLoadedAnnotation(PdfPageBase page, Sharp.PdfDictionary dictionary)
        {
            PageBase = page;
            Dictionary = dictionary;
        }

        internal PdfPageBase PageBase { get; }

        internal Sharp.PdfDictionary Dictionary { get; }

        public PdfAnnotationFlags AnnotationFlags
        {
            get => (PdfAnnotationFlags)Dictionary.Elements.GetInteger("/F");
            set
            {
                Dictionary.Elements.SetInteger("/F", (int)value);
                PageBase.Owner?.Changed();
            }
        }

        /// <summary>Setting it draws the annotation into the page at once.</summary>
        public bool Flatten
        {
            get => _flatten;
            // Setting it back to false does not undo a flattening already drawn here, whereas
            // Syncfusion flattens flagged annotations only when the document is saved.
            set
            {
                _flatten = value;
                if (value)
                {
                    FlattenIntoPage();
                }
            }
        }

        private void FlattenIntoPage()
        {
            var page = PageBase.Page;
            var appearance = Dictionary.Elements.GetDictionary("/AP")?.Elements.GetValue("/N") as Sharp.PdfDictionary;
            if (appearance?.Stream == null && appearance != null)
            {
                appearance = appearance.Elements.GetValue(Dictionary.Elements.GetName("/AS")) as Sharp.PdfDictionary;
            }
            if (appearance?.Stream != null && (AnnotationFlags & PdfAnnotationFlags.Hidden) == 0)
            {
                appearance.Elements.SetName("/Type", "/XObject");
                appearance.Elements.SetName("/Subtype", "/Form");
                if (appearance.Reference == null)
                {
                    page.Owner.Internals.AddObject(appearance);
                }
                var xObjects = page.Resources.Elements.GetDictionary("/XObject");
                if (xObjects == null)
                {
                    xObjects = new Sharp.PdfDictionary(page.Owner);
                    page.Resources.Elements["/XObject"] = xObjects;
                }
                var name = "/Flat" + (xObjects.Elements.Count + 1);
                xObjects.Elements.SetReference(name, appearance);

                // The appearance box is fitted into the annotation rectangle.
                var rect = Dictionary.Elements.GetRectangle("/Rect");
                var box = appearance.Elements.GetRectangle("/BBox");
                var scaleX = box.Width == 0 ? 1 : rect.Width / box.Width;
                var scaleY = box.Height == 0 ? 1 : rect.Height / box.Height;
                var content = string.Format(CultureInfo.InvariantCulture, "Q q {0:0.####} 0 0 {1:0.####} {2:0.####} {3:0.####} cm {4} Do Q",
                    scaleX, scaleY, rect.X1 - box.X1 * scaleX, rect.Y1 - box.Y1 * scaleY, name);
                page.Contents.PrependContent().CreateStream(Encoding.ASCII.GetBytes("q\n"));
                page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("\n" + content + "\n"));
            }
            var annots = page.Elements.GetArray("/Annots");
            PdfLoadedFormFieldCollection.RemoveFrom(annots, Dictionary);
            PdfLoadedFormFieldCollection.RemoveFrom(annots, Dictionary.Elements.GetDictionary("/Popup"));
            PageBase.Owner?.Changed();
        }
    }

    public class PdfLoadedFreeTextAnnotation : PdfLoadedAnnotation
    {
        internal PdfLoadedFreeTextAnnotation(PdfPageBase page, Sharp.PdfDictionary dictionary) : base(page, dictionary)
        {
        }
    }

    public class PdfLoadedRubberStampAnnotation : PdfLoadedAnnotation
    {
        internal PdfLoadedRubberStampAnnotation(PdfPageBase page, Sharp.PdfDictionary dictionary) : base(page, dictionary)
        {
        }

        /// <summary>The stamp as the page shows it: the page is rendered and cut to the stamp's rectangle.</summary>
        public Image[] GetImages()
        {
            // The cut also shows whatever the page draws beneath or over the stamp, unlike
            // Syncfusion, which returns the images held in the stamp itself. A rectangle wholly
            // off the page gives an empty array.
            var rect = Dictionary.Elements.GetRectangle("/Rect");
            var index = PageBase.Owner.IndexOf(PageBase);
            const float dpi = 150;
            var scale = dpi / 72;
            using (var bitmap = PageBase.Owner.ExportAsImage(index, dpi, dpi))
            {
                var height = (float)PageBase.Page.Height.Point;
                var area = Rectangle.Intersect(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    Rectangle.Round(new RectangleF((float)rect.X1 * scale, (height - (float)rect.Y2) * scale, (float)rect.Width * scale, (float)rect.Height * scale)));
                return area.Width > 0 && area.Height > 0 ? new Image[] { bitmap.Clone(area, bitmap.PixelFormat) } : new Image[0];
            }
        }
    }
}
