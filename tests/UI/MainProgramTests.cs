/*
 * Drives the main window's view models and services with fakes and temporary files. Document
 * preparation copies, joins or passes files through. Batch OCR follows the preset chosen over the
 * Mediator. Marked areas and QR codes are read and forwarded to accounting, and saving the
 * settings is expected to trigger a new licence check. The fakes are configured with maps from
 * member names to handlers, and setter calls are caught under their set_ accessor names.
 */
using Archivar.Tests.DataExtern;
using Archivar.Tests.Pdf;
using Archivar.Tests.Scan;
using Archivar.UI.Models;
using System.Drawing;
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.UI.Settings;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Pdf.Syncfusion;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Scan;
using Welbevik.Archivar.Scan.IronOcr;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.ViewModels;
using Xunit;

namespace Archivar.Tests.UI;

/// <summary>
/// The main window's jobs through its view models. The processing and open sections can't run here: choosing a
/// mandant goes through Application.Current.Dispatcher and the open section hooks the main window, both WPF.
/// The view models share the static Mediator, so they stay in this one class (run one at a time).
/// </summary>
public class MainProgramTests
{
    private readonly SyncfusionPdfHandler _pdfHandler = new SyncfusionPdfHandler(new ExceptionUtility("test"));

    [Fact]
    public async Task OpenWithCopyWorksOnTheTempWorkFile()
    {
        using var pdfs = new PdfFiles();
        var original = pdfs.Make("Beleg.pdf", 2);
        var service = new DocumentPreparingService(_pdfHandler);

        // With the copy flag, the single file is expected at TempWorkFile.pdf in the temp
        // directory, so edits never touch the original. Without the flag, the original path itself
        // comes back.
        var opened = await service.PrepareAsync(new[] { original }, true);

        Assert.Equal(Path.Combine(TempFileHelper.GetDirectory(), "TempWorkFile.pdf"), opened);
        Assert.Equal(2, _pdfHandler.PagesCount(opened));
        Assert.False(service.IsPreApprovalFile);
        Assert.Equal(original, await service.PrepareAsync(new[] { original }, false));
    }

    [Fact]
    public async Task SeveralFilesAreJoinedAndAPreApprovalFileOpensAsItIs()
    {
        using var pdfs = new PdfFiles();
        var service = new DocumentPreparingService(_pdfHandler);

        // The two inputs are joined into one file of 1 + 2 = 3 pages.
        var joined = await service.PrepareAsync(new[] { pdfs.Make("a.pdf", 1), pdfs.Make("b.pdf", 2) }, false);
        Assert.Equal(3, _pdfHandler.PagesCount(joined));

        // A file named like a pre-approval is returned as it is even though copying was requested,
        // and IsPreApprovalFile reports it. An empty input list gives an empty string.
        var preApproval = pdfs.Make("57_Archivar-Vorgenehmigung.pdf", 1);
        Assert.Equal(preApproval, await service.PrepareAsync(new[] { preApproval }, true));
        Assert.True(service.IsPreApprovalFile);
        Assert.Equal("", await service.PrepareAsync(new string[0], true));
    }

    private class RecordingOcrDialog : IOcrProgressDialog
    {
        public List<string> Calls { get; } = new();
        public void ProcessOcr(string mandantPath) => Calls.Add(mandantPath);
    }

    [Fact]
    public void BatchOcrStartsForTheChosenPresetsMandant()
    {
        // The variable is declared as null first so the lambda can refer to itself. The handler
        // unregisters on the first notification, so it leaves no listener in the static Mediator
        // for later tests.
        Action<object> once = null;
        once = _ => Mediator.Unregister(MediatorToken.PresetSelectionChanged(), once);
        Mediator.Register(MediatorToken.PresetSelectionChanged(), once);
        var dialogs = new[] { new RecordingOcrDialog(), new RecordingOcrDialog() };
        // Two view models are built to show that each of them receives the preset broadcast, not
        // only the first one registered.
        var viewModels = dialogs.Select(d => new SectionOCRViewModel(d)).ToList();

        // The preset reaches the view models only through the Mediator. Each OcrCommand then opens
        // its own dialog with that mandant path.
        Mediator.NotifyColleagues(MediatorToken.PresetSelectionChanged(), new MandantPreset { MandantPath = "/mandanten/M1" });
        viewModels.ForEach(v => v.OcrCommand.Execute(null));

        Assert.All(dialogs, d => Assert.Equal(new[] { "/mandanten/M1" }, d.Calls));
    }

    private readonly ExceptionUtility _log = new ExceptionUtility("test") { IsLoggingActive = false };

    [Fact]
    public async Task MarkedAmountIsReadAndSentToAccounting()
    {
        var selection = new Dictionary<string, object>();
        // Setter calls on the interactor are recorded per property, so the test can see which
        // selection modes the view model switches on and off.
        var interactor = Fake<IPdfInteractor>.Create(new()
        {
            ["set_AreaSelectionEnabled"] = a => selection["area"] = a[0],
            ["set_PageSelectionEnabled"] = a => selection["page"] = a[0],
        });
        var sent = new List<(DataField, string)>();
        var accounting = Fake<IAccountingInterop>.Create(new() { ["Send"] = a => { sent.Add(((DataField)a[0], (string)a[1])); return null; } });
        var documentService = new DocumentService(Fake<IPdfHandler>.Create(), Fake<IPdfSigner>.Create(), Fake<IAccounting>.Create(), Fake<IERPInteraction>.Create(), Fake<ILicense>.Create(), _log);
        var dialog = new ConfirmingDialogService();
        var viewModel = new SectionEditViewModel(documentService, new TextScanService(new IronOcrTextScanEngine(_log), interactor, _log), accounting, Fake<IQrScanService>.Create(), dialog, interactor);
        documentService.SetFilePath(ScanDocuments.TextPdf("Rechnung Nummer 4711", "Betrag: 1.234,50"), false);

        // Choosing the cost field must turn page selection off and area selection on.
        viewModel.ToolBarCommand.Execute(ToolbarBarCommandEnum.FirstPageSelection);
        viewModel.ToolBarCommand.Execute(ToolbarBarCommandEnum.SelectCost);
        Assert.Equal((false, true), ((bool)selection["page"], (bool)selection["area"]));
        // This is the same area as in OcrTests: the second line, whose amount must be sent to
        // accounting as 1234.50.
        await viewModel.ScanAsync(0, new Rectangle(60, 118, 260, 30));
        viewModel.ToolBarCommand.Execute(ToolbarBarCommandEnum.SelectInvoiceNr);
        // There is no text at 400 pt, because the lines sit at 100 and 140 pt. The invoice number
        // scan therefore finds nothing, sends nothing and raises exactly one error dialog.
        await viewModel.ScanAsync(0, new Rectangle(60, 400, 260, 30));

        Assert.Equal(new[] { (DataField.InvoiceCost, "1234.50") }, sent);
        // Once the scans are done, area selection is expected to be switched off again.
        Assert.False((bool)selection["area"]);
        Assert.Contains("keine Rechnungsnummer", Assert.Single(dialog.Errors));
    }

    /// <summary>Page bitmaps can't be made here (System.Drawing), so the engine answers with the codes it "reads".</summary>
    [Fact]
    public async Task QrCodeOfTheClickedPageGoesToAccounting()
    {
        // The engine's Scan answers from this queue in call order, so the test controls what each
        // click reads.
        var bill = new QrCodeScanResult { FullData = "SPC", Amount = "1234.50" };
        var codes = new Queue<QrCodeScanResult>(new[] { bill, new QrCodeScanResult(), new QrCodeScanResult() });
        var sent = new List<(DataField, QrCodeScanResult)>();
        var accounting = Fake<IAccountingInterop>.Create(new() { ["SendQrData"] = a => { sent.Add(((DataField)a[0], (QrCodeScanResult)a[1])); return null; } });
        var dialog = new ConfirmingDialogService();
        var viewModel = new SectionEditViewModel(Fake<IDocumentService>.Create(), Fake<ITextScanService>.Create(), accounting,
            new QrScanService(Fake<IQrCodeScanEngine>.Create(new() { ["Scan"] = _ => codes.Dequeue() })), dialog, Fake<IPdfInteractor>.Create());

        // Both calls on page 0 are expected to succeed, the first call on page 1 finds no code,
        // and the last call passes true as its final argument.
        Assert.Equal(ScanQrCodeResultEnum.Success, await viewModel.ScanQrCode("a.pdf", 0, null, false));
        viewModel.ToolBarCommand.Execute(ToolbarBarCommandEnum.SelectQrCode);
        Assert.Equal(ScanQrCodeResultEnum.Success, await viewModel.ScanQrCode("a.pdf", 0, null, false));
        viewModel.ToolBarCommand.Execute(ToolbarBarCommandEnum.SelectQrCode);
        Assert.Equal(ScanQrCodeResultEnum.NoCodeFound, await viewModel.ScanQrCode("a.pdf", 1, null, false));
        await viewModel.ScanQrCode("a.pdf", 1, null, true);

        // Only the bill is sent as QrCode data, and the empty results never reach accounting. The
        // empty queue shows that the calls consumed all three results.
        Assert.Equal(new[] { (DataField.QrCode, bill) }, sent);
        Assert.Contains("kein QR-Code", Assert.Single(dialog.Errors));
        Assert.Empty(codes);
    }

    [Fact]
    public async Task SavedSettingsMakeTheMainWindowCheckTheLicenceAgain()
    {
        var settings = new MemorySettings();
        var dialog = new ConfirmingDialogService();
        // ValidateAsync returns an already faulted task, so every licence check fails with the
        // message "abgelaufen".
        var licenseService = Fake<ILicenseService>.Create(new()
        {
            ["GetLicenseInfo"] = _ => new LicenseInfo(),
            ["ValidateAsync"] = _ => Task.FromException(new LicenseException("abgelaufen")),
        });
        // The main window view model is kept only for its reaction: it must answer the saved
        // settings by validating the licence and publishing the result over the Mediator.
        _ = new MainWindowViewModel(licenseService, _log, settings, Fake<ILicense>.Create(), dialog, Fake<IExternWebservice>.Create());
        var settingsDialog = new ExternSettingsDialogViewModel(settings, Fake<IPdfInteractor>.Create(), licenseService, _log, Fake<IAccounting>.Create(),
            Fake<IAccountingInterop>.Create(), Fake<IExternWebservice>.Create(), Fake<IDocumentsSelector>.Create(), new JsonFileService(),
            Fake<ICustomerSymmetricKeyService>.Create(), "test") { DialogService = dialog };
        await settingsDialog.Initialize();
        // This creates a pending change, so Save has something to store and IsChanged can be
        // checked for going back to false.
        settingsDialog.EmailSubjectText = "Genehmigung {BelegNr}";
        var validated = new TaskCompletionSource<OnLicenseValidatedArgs>();
        Action<object> listener = a => validated.TrySetResult((OnLicenseValidatedArgs)a);
        Mediator.Register(MediatorToken.LicenseValidated(), listener);
        try
        {
            await settingsDialog.Save();
            // The wait is bounded, so a missing message fails the test after ten seconds instead
            // of hanging it.
            var result = await validated.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.False(result.IsValid);
            Assert.Contains("abgelaufen", result.Message);
        }
        finally
        {
            // The Mediator is static, so the listener is removed even when an assertion fails, to
            // keep it away from other tests.
            Mediator.Unregister(MediatorToken.LicenseValidated(), listener);
        }
        Assert.Equal("Genehmigung {BelegNr}", settings.EmailSubjectText);
        Assert.False(settingsDialog.IsChanged);
    }
}
