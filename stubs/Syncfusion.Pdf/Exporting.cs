// Stands in for Syncfusion.Pdf.Exporting (image information of a page) and the text-extraction types of
// Syncfusion.Pdf that the PDF viewer hands out.
using System.Collections.Generic;
using System.Drawing;

namespace Syncfusion.Pdf.Exporting
{
    public class PdfImageInfo
    {
        internal PdfImageInfo(string name)
        {
            Name = name;
        }

        /// <summary>The image's name in the page resources.</summary>
        internal string Name { get; }
    }
}

namespace Syncfusion.Pdf
{
    public class TextLines : List<TextLine>
    {
    }

    public class TextLine
    {
        public RectangleF Bounds { get; set; }

        public List<TextWord> WordCollection { get; set; } = new List<TextWord>();
    }

    public class TextWord
    {
        public RectangleF Bounds { get; set; }

        public string Text { get; set; }
    }

    public class TextData
    {
        public RectangleF Bounds { get; set; }

        public string Text { get; set; }
    }
}
