using System.Drawing;
using Welbevik.Archivar;
using Welbevik.Archivar.Scan;
using Archivar.Tests.DataExtern;
using Welbevik.Archivar.Services;
using Xunit;

namespace Archivar.Tests.Core;

public class EnumJoinTests
{
    // The edit section scans with DataField.InvoiceCost / InvoiceNumber; the text scan cleans up
    // under the same names before the value goes to the accounting program.
    [Theory]
    [InlineData(DataField.InvoiceCost, "Total CHF 1'234,50", "1234.50")]
    [InlineData(DataField.InvoiceNumber, "RE 2024/17 #", "RE2024/17")]
    [InlineData(DataField.QrCode, "RE 2024/17 #", "RE 2024/17 #")]
    public async Task TextScanCleansUpTheFieldTheWindowScans(DataField field, string scanned, string expected)
    {
        var engine = Fake<ITextScanEngine>.Create(new() { ["ScanAsync"] = _ => new TextScanResult { Text = scanned } });

        var text = await new TextScanService(engine, null, null).ScanAsync("beleg.pdf", 0, new Rectangle(1, 2, 3, 4), field);

        Assert.Equal(expected, text);
    }
}
