/*
 * Checks how the ZXing-based QR engine turns decoded codes into one scan result: a lone Swiss QR
 * bill is parsed into its fields, several codes are handed to a selector, and a blank page gives
 * null. ScanPage paints each code into a white page buffer and decodes all codes at once. It then
 * passes the raw results to ReadQrCodes, together with a selector that records what it was
 * offered.
 */
using Welbevik.Archivar;
using Welbevik.Archivar.Scan;
using Welbevik.Archivar.Scan.QrCode;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Archivar.Tests.Scan;

/// <summary>
/// System.Drawing does not run here, so the page is a BGRA buffer read by ZXing's generic reader with the engine's
/// options; the engine then reads the codes found.
/// </summary>
public class QrCodeTests
{
    private const string Reference = "210000000003139471430009017";

    /// <summary>
    /// The empty strings fill the unused ultimate-creditor block. This keeps the amount, currency,
    /// debtor and reference lines at their fixed positions in the Swiss QR bill layout.
    /// </summary>
    private static readonly string Bill = string.Join("\n",
        "SPC", "0200", "1", "CH4431999123000889012", "S", "Muster AG", "Bahnhofstrasse", "1", "8000", "Zürich", "CH",
        "", "", "", "", "", "", "", "1234.50", "CHF", "S", "Max Kunde", "Weg", "2", "3000", "Bern", "CH",
        "QRR", Reference, "Rechnung 4711", "EPD");

    private readonly PickingSelector _selector = new PickingSelector();

    private QrCodeScanResult ScanPage(params string[] codes)
    {
        const int width = 900, height = 1200;
        // Every byte is 255, so each BGRA pixel starts as opaque white.
        var page = Enumerable.Repeat((byte)255, width * height * 4).ToArray();
        for (int i = 0; i < codes.Length; i++)
        {
            var code = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 400, Height = 400, Margin = 2, CharacterSet = "UTF-8" }
            }.Write(codes[i]);
            // Row y of code i is copied to page offset ((50 + 550·i + y)·900 + 50 + 400·i)·4. The
            // first code starts at (50, 50) and the second at (450, 600), so codes of the
            // requested 400 pixels neither overlap nor leave the 900 by 1200 page.
            for (int y = 0; y < code.Height; y++)
                Array.Copy(code.Pixels, y * code.Width * 4, page, ((50 + 550 * i + y) * width + 50 + 400 * i) * 4, code.Width * 4);
        }

        var reader = new BarcodeReaderGeneric
        {
            AutoRotate = true,
            Options = new DecodingOptions { PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE }, TryInverted = true, TryHarder = true }
        };
        var results = reader.DecodeMultiple(page, width, height, RGBLuminanceSource.BitmapFormat.BGRA32);
        return new ZXingQrCodeLibScanEngine(new ExceptionUtility("test"), _selector).ReadQrCodes(results);
    }

    [Fact]
    public void QrBillFieldsAreRead()
    {
        var result = ScanPage(Bill);

        Assert.True(result.IsSwissQRInvoice);
        Assert.Equal(("CH4431999123000889012", "Muster AG", "1234.50", "CHF", Reference, "QR mit Referenz"),
            (result.QrIban, result.CreditorName, result.Amount, result.Currency, result.Reference, result.ReferenceType));
        Assert.Equal(Bill, result.FullData);
        // With only one code on the page, the selector is never consulted.
        Assert.Null(_selector.Offered);
    }

    [Fact]
    public void SeveralCodesGoToTheSelector()
    {
        var result = ScanPage("Kundennummer 12345", Bill);

        Assert.Equal(2, _selector.Offered.Count);
        // The plain-text code is still reported, only not as a QR bill, and it carries at least
        // three result points from ZXing.
        Assert.Contains(_selector.Offered, r => !r.IsSwissQRInvoice && r.FullData == "Kundennummer 12345" && r.Points.Count >= 3);
        Assert.Equal(Reference, result.Reference);
    }

    [Fact]
    public void PageWithoutCodeGivesNoResult()
    {
        Assert.Null(ScanPage());
        Assert.Null(_selector.Offered);
    }

    private class PickingSelector : IQrCodeSelector
    {
        public List<QrCodeScanResult> Offered { get; private set; }

        /// <summary>
        /// Records the offered list and returns the first QR bill in it, or null if there is none.
        /// </summary>
        public QrCodeScanResult QrCodeSelection(List<QrCodeScanResult> result)
        {
            Offered = result;
            return result.FirstOrDefault(r => r.IsSwissQRInvoice);
        }
    }
}
