/*
 * Finds QR codes on a scanned page image with ZXing and turns the chosen code into a
 * QrCodeScanResult, recognising Swiss QR invoices by their line layout. The page-based Scan first
 * decodes the given bitmap and falls back to images extracted from the PDF page. When that finds a
 * non-invoice code, it blacks out the code's points and scans again, so that only an invoice code
 * is accepted. ReadQrCodes parses every text-bearing QR result and lets the injected selector pick
 * one when several are found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ZXing;
using ZXing.Common;

namespace Welbevik.Archivar.Scan.QrCode
{
    public class ZXingQrCodeLibScanEngine : IQrCodeScanEngine
    {
        private readonly IExceptionUtility _exceptionUtility;
        private readonly IQrCodeSelector _qrCodeSelector;
        /// <summary>
        /// Only QR-format results with non-empty text count as found codes; every count and filter
        /// below uses this test.
        /// </summary>
        private readonly Func<Result, bool> _isQrCodeWithText = r => r.BarcodeFormat == BarcodeFormat.QR_CODE && !string.IsNullOrEmpty(r.Text);

        public ZXingQrCodeLibScanEngine(IExceptionUtility exceptionUtility, IQrCodeSelector qrCodeSelector)
        {
            _exceptionUtility = exceptionUtility ?? throw new ArgumentNullException();
            _qrCodeSelector = qrCodeSelector ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// The caller hands over the bitmap, which is disposed before this method returns; null
        /// means no usable code was found.
        /// </summary>
        public QrCodeScanResult Scan(Bitmap bitmap, int pageIndex, string filename)
        {
            var scanResult = ScanInternal(bitmap, pageIndex, filename);
            
            // Hack: tranfer2 App macht vergrösserte QR-Codes. Diese sind nicht lesbar. Deshalb wird bei Invoice-Scans ohne SCOR / QRR
            // Reference der QR-Code trotzdem gelöscht, sodass wir den normalen Code finden. Zuerst löschen wir einen Punkt, wenn es
            // are Invoice ist und kein SCOR / QRR

            if (scanResult != null && scanResult.IsSwissQRInvoice == false &&  scanResult.Points.Any())
            {
                // Hack: tranfer2 App macht vergrösserte QR-Codes. Diese sind nicht lesbar.Deshalb wird bei Invoice-Scans ohne SCOR / QRR
                // Reference der QR-Code trotzdem gelöscht, sodass wir den normalen Code finden
                try
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        foreach (var point in scanResult.Points)
                        {
                            // Each 50-pixel square starts at the point and extends right and down,
                            // covering part of the code so the next decode does not return it.
                            g.FillRectangle(Brushes.Black, point.X , point.Y , 50 , 50);

                        }
                    }
                }
                catch (Exception ex)
                {
                    _exceptionUtility.LogException(ex, Environment.UserName + ": ZXingQrCodeLibScanEngine.Scan() --> FillRectangle");
                }

                scanResult = ScanInternal(bitmap, pageIndex, filename);

                // After masking, only a Swiss QR invoice is accepted; finding the same or another
                // plain code again gives null.
                if (scanResult == null || scanResult.IsSwissQRInvoice == false)
                {
                    scanResult = null;
                }
            }

            bitmap.Dispose();

            return scanResult;
        }
        /// <summary>
        /// Exceptions are logged and swallowed here, so any failure, including one in the PDF
        /// fallback, shows up as a null result.
        /// </summary>
        private QrCodeScanResult ScanInternal(Bitmap bitmap, int pageIndex, string filename)
        {
            QrCodeScanResult scanResult = null;
            try
            {
                // The caller's bitmap is not disposed here because Scan may still paint on it and
                // scan it again.
                var qrcodes = ScanBitmaps(new[] { bitmap }, false);
                if (qrcodes == null || qrcodes.Count(_isQrCodeWithText) <= 0)
                {
                    // Fallback: the images embedded in the PDF page are decoded instead. These
                    // images belong to this method, and ScanBitmaps disposes them.
                    var extractor = new Pdf.Syncfusion.SyncfusionPdfImageExtractor(_exceptionUtility);
                    var images = extractor.GetImages(filename, pageIndex);

                    qrcodes = ScanBitmaps(images, true);
                }

                scanResult = ReadQrCodes(qrcodes);
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": ZXingQrCodeLibScanEngine.ScanInternal()");
            }

            return scanResult;
        }
        /// <summary>
        /// Collects results across all images. A failing decode is logged and rethrown, which ends
        /// the loop for the remaining images.
        /// </summary>
        private Result[] ScanBitmaps(Bitmap[] images, bool disposeBitmaps = true)
        {
            var results = new List<Result>();

            foreach (var bitmap in images)
            {
                try
                {
                    var options = new DecodingOptions
                    {
                        PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                        TryInverted = true,
                        TryHarder = true,
                        PureBarcode = false,
                    };
                    var barcodeReader = new BarcodeReader
                    {
                        AutoRotate = true,
                        Options = options
                    };
                    var result = barcodeReader.DecodeMultiple(bitmap);

                    // A bitmap's whole result set is kept once it holds at least one text-bearing
                    // QR code; ReadQrCodes filters the set again.
                    if (result != null && result.Count(_isQrCodeWithText) > 0)
                    {
                        results.AddRange(result);
                    }
                }
                catch (Exception ex)
                {
                    _exceptionUtility.LogException(ex, Environment.UserName + ": ZXingQrCodeLibScanEngine.ScanBitmaps()");
                    throw;
                }
                finally
                {
                    if (disposeBitmaps)
                    {
                        bitmap.Dispose();
                    }
                }
            }

            return results.ToArray();
        }
        /// <summary>
        /// Single-pass variant with no PDF fallback and no masking; errors are logged and passed on
        /// to the caller.
        /// </summary>
        public QrCodeScanResult Scan(Bitmap bitmap)
        {
            QrCodeScanResult scanResult = null;

            try
            {
                var options = new DecodingOptions
                {
                    PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                    TryInverted = true,
                    TryHarder = true,
                    PureBarcode = false,
                };
                var barcodeReader = new BarcodeReader
                {
                    AutoRotate = true,
                    Options = options
                };
                var result = barcodeReader.DecodeMultiple(bitmap);

                // Disposed right after decoding and before parsing, since only the decoded results
                // are needed from here on.
                bitmap.Dispose();

                scanResult = ReadQrCodes(result);
            }
            catch (Exception ex)
            {
                _exceptionUtility.LogException(ex, Environment.UserName + ": ZXingQrCodeLibScanEngine.Scan()");
                throw ex;
            }
            return scanResult;
        }

        /// <summary>
        /// One QR code gives its data; with several codes, the selector chooses one result; none
        /// gives null.
        /// </summary>
        internal QrCodeScanResult ReadQrCodes(Result[] qrcodes)
        {
            if (qrcodes == null || qrcodes.Count(_isQrCodeWithText) <= 0)
                return null;

            // FirstOrDefault cannot return null here, because exactly one result matched the
            // predicate.
            if (qrcodes.Count(_isQrCodeWithText) == 1)
            {
                var qrcode = qrcodes.Where(_isQrCodeWithText).FirstOrDefault();

                return ReadQrCodeData(qrcode.Text, qrcode.ResultPoints);
            }

            // With two or more codes, each one is parsed first, so the selector compares finished
            // results, including their IsSwissQRInvoice flag.
            var result = new List<QrCodeScanResult>();
            foreach (var qrResult in qrcodes.Where(_isQrCodeWithText))
            {
                result.Add(ReadQrCodeData(qrResult.Text, qrResult.ResultPoints));
            }

            return _qrCodeSelector.QrCodeSelection(result);
        }

        private QrCodeScanResult ReadQrCodeData(string text, ResultPoint[] points)
        {
            var data = new QrCodeScanResult
            {
                FullData = text
            };

            // Payloads with CRLF, CR or LF endings split the same way, and empty lines are kept so
            // each field stays at a fixed position.
            var lines = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            if (lines.Length > 30)
            {
                data.IsSwissQRInvoice = true;

                data.QrIban = lines[3];
                data.CreditorName = lines[5];
                data.Amount = lines[18];
                data.Currency = lines[19];
                data.Reference = lines[28];
                switch (lines[27])
                {
                    case "NON":
                        data.ReferenceType = "QR ohne Referenz";
                        break;
                    case "SCOR":
                        data.ReferenceType = "QR mit Kreditor Referenz";
                        break;
                    case "QRR":
                    // QRR and any unrecognised value both map to the "with reference" label.
                    default:
                        data.ReferenceType = "QR mit Referenz";
                        break;
                }
            }
            else
            {
                data.IsSwissQRInvoice = false;

                // Result points are kept only for non-invoice codes; Scan uses them to mask the
                // code before scanning again.
                if (points != null)
                {
                    foreach (var point in points)
                    {
                        data.Points.Add(new PointF(point.X, point.Y));
                    }
                }
            }

            return data;
        }
    }
}
