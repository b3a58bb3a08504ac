/*
 * Extracts the raster images of one PDF page as standalone Bitmaps. These include the images
 * embedded in the page content and, after them, the images of any rubber-stamp annotations on that
 * page. Failures are logged rather than thrown, so the caller gets an empty or partial array
 * instead of an exception.
 */
using Welbevik.Archivar.Auxiliary;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Welbevik.Archivar.Pdf.Syncfusion
{
    public class SyncfusionPdfImageExtractor
    {
        private readonly IExceptionUtility _exceptionUtility;

        public SyncfusionPdfImageExtractor(IExceptionUtility exceptionUtility)
        {
            _exceptionUtility = exceptionUtility;
        }

        /// <summary>
        /// pageIndex is zero-based. An index with no page raises an exception, which is logged, and
        /// an empty array is returned.
        /// </summary>
        public Bitmap[] GetImages(string filepath, int pageIndex)
        {
            var list = new List<Bitmap>();
            try
            {
                using (var document = new PdfLoadedDocument(filepath))
                {
                    // Pages that are not PdfLoadedPage instances yield no images.
                    if (document.Pages[pageIndex] is PdfLoadedPage page)
                    {
                        Image[] images = page.ExtractImages();
                        try
                        {
                            // A failure while reading stamp images is logged separately, so the
                            // page's own images are still returned.
                            if (page.Annotations?.Count > 0)
                            {
                                foreach (var anno in page.Annotations)
                                {
                                    if (anno is global::Syncfusion.Pdf.Interactive.PdfLoadedRubberStampAnnotation stamp)
                                    {
                                        // Stamp images are appended after the page images, so the
                                        // page images keep their order first.
                                        images = images.Concat(stamp.GetImages()).ToArray();
                                    }
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            _exceptionUtility.LogException(e1, Environment.UserName + ": SyncfusionPdfImageExtractor.GetAnnotationImages()");
                        }
                        foreach (var image in images)
                        {
                            // Each image is copied into a new Bitmap before the document is
                            // disposed, and the extracted image is released. The caller owns
                            // these bitmaps and should dispose them.
                            var bitmapImage = new Bitmap(image);
                            list.Add(bitmapImage);
                            image.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _exceptionUtility.LogException(e, Environment.UserName + ": SyncfusionPdfImageExtractor.GetImages()");
            }

            return list.ToArray();
        }
    }
}
