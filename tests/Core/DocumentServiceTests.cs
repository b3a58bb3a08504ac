/*
 * Drives DocumentService.ProcessAsync and RestartProcessAsync with fakes that record what they are
 * asked, so each test can check which processing type reached the ERP interaction, which saving
 * type reached the PDF handler and what ended up in the filing folder. The PDF handler and signer
 * fakes copy source to target, so the destination's text shows whether the text written to
 * offen.pdf or the older text remains. The constructor sets offen.pdf as the current document;
 * each test then files it as voucher 4711 of mandant M, or is refused with an
 * ApplicationException.
 */
using Archivar.Tests.DataExtern;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Services;
using Xunit;

namespace Archivar.Tests.Core;

/// <summary>
/// The processing types and restart options the processing section sends, as DocumentService files them.
/// </summary>
[Collection("AppData")]
public class DocumentServiceTests : IDisposable
{
    /// <summary>
    /// Deleted recursively in Dispose, which removes the filing folder under it as well.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("archivar-docs-").FullName;
    private readonly MandantInfo _mandant;
    private readonly string _destination;
    /// <summary>
    /// Each list gets one argument per call of its fake: the processing type given to
    /// DetermineDestinationPathAsync, the argument at index 3 of
    /// ShowPrepareVendorInvoiceDialogAsync, and the saving type given to SaveAs.
    /// </summary>
    private readonly List<object> _erpTypes = new(), _restartApprovals = new(), _savingTypes = new();
    private readonly DocumentService _service;

    public DocumentServiceTests()
    {
        _mandant = new MandantInfo { MandantPath = "M", Id = "1", FilingPath = Path.Combine(_dir, "Ablage") };
        // A fixed destination, so every filing and restart of 4711 targets the same file.
        _destination = Path.Combine(_mandant.FilingPath, "4711.pdf");
        var erp = Fake<IERPInteraction>.Create(new()
        {
            ["DetermineDestinationPathAsync"] = a => { _erpTypes.Add(a[4]); return _destination; },
            ["ShowPrepareVendorInvoiceDialogAsync"] = a => { _restartApprovals.Add(a[3]); return null; },
        });
        // Copies source to target so the destination gets the current document's text; null is
        // returned, which Fake turns into the return type's default.
        var pdf = Fake<IPdfHandler>.Create(new() { ["SaveAs"] = a => { _savingTypes.Add(a[3]); File.Copy((string)a[0], (string)a[1], true); return null; } });
        var signer = Fake<IPdfSigner>.Create(new() { ["SignAsync"] = a => { File.Copy((string)a[0], (string)a[1], true); return null; } });
        // Only the mandant path N throws, letting the last test check how a failing load is
        // reported; every other path returns null.
        var accounting = Fake<IAccounting>.Create(new() { ["GetMandantInfo"] = a => (string)a[0] == "N" ? throw new IOException("Mandant gesperrt") : null });
        _service = new DocumentService(pdf, signer, accounting, erp, Fake<ILicense>.Create(), new RecordingExceptionUtility());

        var open = Path.Combine(_dir, "offen.pdf");
        File.WriteAllText(open, "%PDF-1.4 neu");
        // Set before any test runs, so the service always has a current file to file.
        _service.SetFilePath(open, false);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task NewFilingIsFiledAsNewAndOnlyOnce()
    {
        var args = new ProcessingArguments { ProcessingType = ProcessingType.ArchivalFile, MandantPath = "M", DocumentIdentifier = "4711", PageFrom = 1, PageTo = 1 };

        Assert.True(await _service.ProcessAsync(args, _mandant));
        Assert.Equal("%PDF-1.4 neu", File.ReadAllText(_destination));
        // Filing once asks the ERP for the destination exactly once, with ArchivalFile, and saves
        // once with InsertNew.
        Assert.Equal(new object[] { ProcessingType.ArchivalFile }, _erpTypes);
        Assert.Equal(new object[] { PdfSavingType.InsertNew }, _savingTypes);

        // A second filing of the same voucher is refused, and the test matches the message by a
        // fragment.
        var ex = await Assert.ThrowsAsync<ApplicationException>(() => _service.ProcessAsync(args, _mandant));
        Assert.Contains("bereits abgelegt", ex.Message);
    }

    [Theory]
    [InlineData(ProcessingType.Approval, RestartApprovalDocumentOptions.AppendToCurrentFile, PdfSavingType.Overwrite, true)]
    [InlineData(ProcessingType.Approval, RestartApprovalDocumentOptions.ReplaceCurrentFile, PdfSavingType.Replace, true)]
    [InlineData(ProcessingType.Correction, RestartApprovalDocumentOptions.RestartWithCurrentFile, null, false)]
    public async Task RestartOfAFiledDocumentTakesTheChosenOption(ProcessingType type, RestartApprovalDocumentOptions option, PdfSavingType? saving, bool approvalModule)
    {
        Directory.CreateDirectory(_mandant.FilingPath);
        // A file must already exist at the destination for a restart; the refusal test below
        // covers the case where it does not.
        File.WriteAllText(_destination, "%PDF-1.4 alt");
        var args = new RestartProcessingArguments { ProcessingType = type, Option = option, IsApprovalModuleActive = approvalModule, MandantPath = "M", DocumentIdentifier = "4711", PageFrom = 1, PageTo = 1 };

        Assert.True(await _service.RestartProcessAsync(args, _mandant));

        // Append maps to Overwrite and Replace to Replace; RestartWithCurrentFile saves nothing,
        // so the old text stays at the destination.
        Assert.Equal(saving == null ? Array.Empty<object>() : new object[] { saving }, _savingTypes);
        // The restart dialog is only called with the approval module active, and then gets true at
        // index 3.
        Assert.Equal(approvalModule ? new object[] { true } : Array.Empty<object>(), _restartApprovals);
        Assert.Equal(saving == null ? "%PDF-1.4 alt" : "%PDF-1.4 neu", File.ReadAllText(_destination));
    }

    [Fact]
    public async Task RestartOfADocumentThatIsNotFiledIsRefused()
    {
        // Nothing is written at the destination, so the restart finds no filed document.
        var args = new RestartProcessingArguments { ProcessingType = ProcessingType.Approval, Option = RestartApprovalDocumentOptions.RestartWithCurrentFile, MandantPath = "M", DocumentIdentifier = "4711" };

        var ex = await Assert.ThrowsAsync<ApplicationException>(() => _service.RestartProcessAsync(args, _mandant));
        Assert.Contains("nicht gefunden", ex.Message);
    }

    /// <summary>The processing section shows an ApplicationException's message as it is.</summary>
    [Fact]
    public async Task FilingWithNoMandantChosenIsRefused()
    {
        var args = new ProcessingArguments { ProcessingType = ProcessingType.ArchivalFile, DocumentIdentifier = "4711", PageFrom = 1, PageTo = 1 };

        // Null mandant info is refused before the ERP interaction or the PDF handler is asked
        // anything.
        var ex = await Assert.ThrowsAsync<ApplicationException>(() => _service.ProcessAsync(args, null));

        Assert.Equal("Mandantinformationen konnten nicht geladen werden.", ex.Message);
        Assert.Empty(_erpTypes);
        Assert.Empty(_savingTypes);
    }

    /// <summary>The given info belongs to mandant M; the info of N cannot be loaded.</summary>
    [Fact]
    public async Task FilingForAMandantWhoseInfoFailsToLoadIsRefused()
    {
        var args = new ProcessingArguments { ProcessingType = ProcessingType.ArchivalFile, MandantPath = "N", DocumentIdentifier = "4711", PageFrom = 1, PageTo = 1 };

        // The info passed is for M but the arguments name N, whose GetMandantInfo fake throws an
        // IOException; the caller still sees the same ApplicationException message.
        var ex = await Assert.ThrowsAsync<ApplicationException>(() => _service.ProcessAsync(args, _mandant));

        Assert.Equal("Mandantinformationen konnten nicht geladen werden.", ex.Message);
        Assert.Empty(_savingTypes);
    }
}
