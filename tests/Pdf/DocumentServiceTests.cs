/*
 * Drives the document service's filing steps end to end on real PDFs in a temporary folder. A work
 * file of three pages is cut, signed and filed, with fakes for the licence, accounting and ERP
 * parts. Each test checks the filed file, whether it is signed, and which pages stay in the work
 * file. Refusals must leave the filing folder and the work file as they were.
 */
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Pdf.Syncfusion;
using Welbevik.Archivar.Services;
using Xunit;

namespace Archivar.Tests.Pdf;

/// <summary>
/// Filing as the processing section calls it, into a temporary filing folder, past the licence check
/// with the test's own licence object.
/// </summary>
[Collection("AppData")]
public class DocumentServiceTests : IDisposable
{
    /// <summary>
    /// Each test gets its own temporary folder, deleted again in Dispose.
    /// </summary>
    private readonly PdfFiles _files = new();
    private readonly ExceptionUtility _log = new("test") { IsLoggingActive = false };
    private readonly SyncfusionPdfHandler _handler;
    private readonly TestLicense _license = new();
    private readonly MandantInfo _mandant;

    public DocumentServiceTests()
    {
        _handler = new SyncfusionPdfHandler(_log);
        // The filing and private paths lie inside the test folder. Only the filing folder is
        // created here.
        _mandant = new MandantInfo { MandantPath = "M1", FilingPath = _files.Path("filing"), PrivateFilingPath = _files.Path("private") };
        Directory.CreateDirectory(_mandant.FilingPath);
    }

    public void Dispose() => _files.Dispose();

    private DocumentService Service(IPdfSigner signer = null)
    {
        // A service is built new for each test, on a work file of three pages drawn 1, 2 and 3.
        var service = new DocumentService(_handler, signer ?? new TestSigner(_handler), new TestAccounting(), new TestErp(), _license, _log);
        service.SetFilePath(_files.Make("work.pdf", 3), false);
        return service;
    }

    /// <summary>
    /// PageFrom 0 to PageTo 1 is zero-based and inclusive, so it selects the pages drawn 1 and 2.
    /// </summary>
    private T Args<T>(ProcessingType type) where T : ProcessingArgumentsBase, new() => new()
    {
        MandantPath = "M1", DocumentIdentifier = "4711", PageFrom = 0, PageTo = 1, ProcessingType = type
    };

    /// <summary>
    /// A signed file holds its signature field name as plain text, so the raw file is searched for
    /// the field title.
    /// </summary>
    private static bool IsSigned(string path) => File.ReadAllText(path).Contains("/T(Welbevik Signatur");

    [Fact]
    public async Task FilesANewReceiptSignedAndCutsItsPagesFromTheWorkFile()
    {
        var service = Service();

        Assert.True(await service.ProcessAsync(Args<ProcessingArguments>(ProcessingType.ArchivalFile), _mandant));

        var filed = Path.Combine(_mandant.FilingPath, "4711.pdf");
        // Pages 1 and 2 are filed as 4711.pdf, and only page 3 stays in the work file.
        Assert.Equal("1,2", PdfFiles.Pages(filed));
        Assert.True(IsSigned(filed));
        Assert.Equal("3", PdfFiles.Pages(service.FilePath));
    }

    [Fact]
    public async Task FilesAPreApprovalUnderItsPreApprovalName()
    {
        var service = Service();

        Assert.True(await service.ProcessPreApprovalAsync(Args<ProcessingArgumentsBase>(ProcessingType.ArchivePreapproved), _mandant));

        var filed = PelriroFilingHelper.GetPreApprovalDestinationPath(_mandant.FilingPath);
        Assert.Equal("1,2", PdfFiles.Pages(filed));
        Assert.Equal("3", PdfFiles.Pages(service.FilePath));
    }

    [Fact]
    public async Task ARestartAppendsTheSelectedPagesToTheFiledReceipt()
    {
        var filed = Path.Combine(_mandant.FilingPath, "4711.pdf");
        // The receipt is already filed with one page, drawn 1.
        File.Copy(_files.Make("old.pdf", 1), filed);
        var service = Service();
        var args = Args<RestartProcessingArguments>(ProcessingType.Correction);
        args.Option = RestartApprovalDocumentOptions.AppendToCurrentFile;
        // Zero-based page 2 is the one drawn 3, so the filed receipt becomes "1,3" and is signed
        // again.
        args.PageFrom = 2;
        args.PageTo = 2;

        Assert.True(await service.RestartProcessAsync(args, _mandant));

        Assert.Equal("1,3", PdfFiles.Pages(filed));
        Assert.True(IsSigned(filed));
        Assert.Equal("1,2", PdfFiles.Pages(service.FilePath));
    }

    [Fact]
    public async Task RefusesAReceiptThatIsFiledAlready()
    {
        File.Copy(_files.Make("old.pdf", 1), Path.Combine(_mandant.FilingPath, "4711.pdf"));
        var service = Service();

        // Filing 4711 again is refused, and the work file keeps all three pages.
        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.ProcessAsync(Args<ProcessingArguments>(ProcessingType.ArchivalFile), _mandant));

        Assert.Equal("Beleg 4711 ist bereits abgelegt.", error.Message);
        Assert.Equal("1,2,3", PdfFiles.Pages(service.FilePath));
    }

    [Fact]
    public async Task WithoutTheSigningCertificateNothingIsFiled()
    {
        // This signer is given no certificate and finds none. Signing fails with
        // FileNotFoundException, and nothing is filed.
        var service = Service(new QuoVadisSwissAdvancedSoftKeySigner(_log, _handler));

        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.ProcessAsync(Args<ProcessingArguments>(ProcessingType.ArchivalFile), _mandant));

        Assert.Equal("Fehler beim Signieren des Belegs 4711.", error.Message);
        Assert.IsType<FileNotFoundException>(error.InnerException);
        Assert.Empty(Directory.GetFiles(_mandant.FilingPath));
        Assert.Equal("1,2,3", PdfFiles.Pages(service.FilePath));
    }

    [Fact]
    public async Task TheLicencesDocumentLimitStopsFiling()
    {
        // One receipt is already filed under the limit of 1, so filing a second one must fail.
        _license.DocumentLimitationPerMandant = 1;
        File.Copy(_files.Make("other.pdf", 1), Path.Combine(_mandant.FilingPath, "1.pdf"));
        var service = Service();

        var error = await Assert.ThrowsAsync<ApplicationException>(() => service.ProcessAsync(Args<ProcessingArguments>(ProcessingType.ArchivalFile), _mandant));

        Assert.Contains("maximale Anzahl an Belegen (1)", error.Message);
        Assert.False(File.Exists(Path.Combine(_mandant.FilingPath, "4711.pdf")));
    }

    /// <summary>Signs as the product's signer does, with a certificate and time-stamp server of the test's own.</summary>
    private sealed class TestSigner(IPdfHandler handler) : IPdfSigner
    {
        private static readonly System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate = PdfFiles.Certificate();

        public async Task SignAsync(string inputPath, string outputPath, bool disabledLtv)
        {
            // A local time-stamp server is started for each signing and disposed once the handler
            // has signed.
            using var authority = new TimeStampAuthority.TimeStampAuthority(Certificate);
            await handler.SignPdfAsync(inputPath, outputPath, disabledLtv, authority.Address.ToString(), Certificate);
        }
    }

    /// <summary>The test's own licence object: licensed, signing on, no document limit unless set.</summary>
    private sealed class TestLicense : ILicense
    {
        public void Load(string licenseFilePath) { }
        public bool Validate() => true;
        public Guid Id => Guid.Empty;
        public string Customer => "Test";
        public string Email => "";
        public int Quantity => 1;
        public DateTime Expiration => DateTime.MaxValue;
        public bool IsExternApprovalModulActive => false;
        public int MaxResponsibleUsers => 0;
        public bool IsSignatureDisabled => false;
        public bool HasLicense => true;
        public int DocumentLimitationPerMandant { get; set; }
    }

    /// <summary>The accounting program is not asked: the mandant is handed in and the document number check is left out.</summary>
    private sealed class TestAccounting : IAccounting
    {
        /// <summary>
        /// The mandant id is the path itself, and every lookup returns null or does nothing.
        /// </summary>
        public string GetIdFromMandantPath(string mandantPath) => mandantPath;
        public void ClearSageMandantId(MandantInfo info) { }
        public MandantInfo GetMandantInfo(string mandantPath, string passwd) => null;
        public MandantInfo GetMandantInfo(string mandantPath) => null;
        public void SaveMandantInfo(MandantInfo mandantInfo) { }
        public Task<PelriroDocumentAccountState> GetDocumentAccountStateAsync(MandantInfo mandantInfo, string documentNr,
            ApprovalPelriroAccountsInfo approvalSageAccountsInfo) => Task.FromResult<PelriroDocumentAccountState>(null);
        public void CheckAndSetDocIdIfNotExists(string mandantPath, string pwd, string documentNr) { }
        public Task<InvoiceDocumentInformation> GetInvoiceDocumentInformationAsync(MandantInfo mandantInfo, string documentNr,
            PelriroBuchungType buchType) => Task.FromResult<InvoiceDocumentInformation>(null);
    }

    /// <summary>Names the filing path as the program's ERP interaction does; no approval, no web requests.</summary>
    private sealed class TestErp : IERPInteraction
    {
        /// <summary>
        /// Pre-approvals go to the pre-approval file under the effective filing path. Everything
        /// else goes to the path built from the identifier and the private flag.
        /// </summary>
        public Task<string> DetermineDestinationPathAsync(MandantInfo mandantInfo, string documentIdentifier, IProgress<ProcessingProgress> progress,
            bool isPrivateDocument, ProcessingType processingType, int preOrApprovalId, string existingApprovalComment) =>
            Task.FromResult(processingType == ProcessingType.ArchivePreapproved
                ? PelriroFilingHelper.GetPreApprovalDestinationPath(mandantInfo.EffectiveFilingPath)
                : PelriroFilingHelper.GetEffectiveDestinationPath(isPrivateDocument, documentIdentifier, mandantInfo.EffectiveFilingPath, mandantInfo.PrivateFilingPath));
        public Task<bool> CanProcessPreApprovalAsync(string mandantId, string filepath) => Task.FromResult(true);
        public Task CheckAccountStateAsync() => Task.CompletedTask;
        public Task ShowPrepareVendorInvoiceDialogAsync(IProgress<ProcessingProgress> progress, int editResponsibleUserId,
            int editResponsibleUserApprovalStateId, bool isRestartApproval, bool isApprovalModuleActive) => Task.CompletedTask;
        public void FinalizeFile(string path) { }
        public Task ExecuteWebRequestsAsync(bool isPreApprovalFile) => Task.CompletedTask;
    }
}
