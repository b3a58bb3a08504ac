/*
 * Tests of the licence service against licence files it cannot accept: a missing file, unsigned or
 * mismatching signatures, and an expired date. A final test checks that the approvals overview
 * reports such a licence and loads nothing. Every test starts and ends with the service's licence
 * file deleted, so no result depends on another test's file.
 */
using Archivar.Pelriro.Commands.UI;
using Archivar.Tests.DataExtern;
using Portable.Licensing.Validation;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Services;
using Xunit;

namespace Archivar.Tests.License;

/// <summary>
/// The licence check refuses what it must refuse. No signed licence is made here: the files are written
/// unsigned or with a signature that does not match their data.
/// </summary>
[Collection("AppData")]
public class LicenseServiceTests : IDisposable
{
    /// <summary>
    /// The service works on a fixed path from BuildPath, which the constructor and Dispose clear
    /// before and after each test.
    /// </summary>
    private readonly LicenseService _service = new LicenseService(new PortableLicense(), null);

    public LicenseServiceTests() => File.Delete(_service.BuildPath());

    public void Dispose() => File.Delete(_service.BuildPath());

    // A DER ECDSA signature (r = s = 1) that matches no licence data.
    private const string ForeignSignature = "MAYCAQECAQE=";

    /// <summary>
    /// The expiry is written in UTC in RFC 1123 form ("r"). The LicenseVersion attribute and the
    /// Signature element are added only when a value is passed, so null gives a licence without
    /// them.
    /// </summary>
    private static string LicenseXml(DateTime expiration, string signature, string licenseVersion = null) =>
        "<License><Id>6f1c0e44-3a5b-4c7e-9d2f-1b8a7e5c4d30</Id><Type>Standard</Type><Quantity>1</Quantity>" +
        "<Customer><Name>Anna Muster</Name><Company>Muster AG</Company><Email>anna@example.com</Email></Customer>" +
        "<Expiration>" + expiration.ToUniversalTime().ToString("r") + "</Expiration>" +
        "<LicenseAttributes><Attribute name=\"IsApprovalModulActive\">true</Attribute>" +
        (licenseVersion == null ? "" : "<Attribute name=\"LicenseVersion\">" + licenseVersion + "</Attribute>") +
        "</LicenseAttributes>" + (signature == null ? "" : "<Signature>" + signature + "</Signature>") + "</License>";

    /// <summary>
    /// The licence is installed through SetLicense from a temporary file. That file is deleted once
    /// the call returns, so later asserts read only what the service keeps.
    /// </summary>
    private async Task SetLicenseFile(string xml)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, xml);
        await _service.SetLicense(file);
        File.Delete(file);
    }

    [Fact]
    public async Task MissingLicenseFileIsRefusedAsNotLoaded()
    {
        var ex = await Assert.ThrowsAsync<LicenseNotLoadedException>(() => _service.ValidateAsync());
        Assert.Equal("Die Lizenzdatei konnte nicht geladen werden.", ex.Message);
        // Without a licence there is no licence info and no Id.
        Assert.Null(await _service.GetLicenseInfo());
        Assert.Null(_service.Id);
    }

    [Theory]
    [InlineData(null, null)]             // unsigned
    [InlineData(ForeignSignature, null)] // altered: the signature is not the one of this data
    [InlineData(ForeignSignature, "2")]  // the same with the key of licence version 2
    public async Task UnsignedOrAlteredLicenseIsRefused(string signature, string licenseVersion)
    {
        await SetLicenseFile(LicenseXml(DateTime.Now.AddYears(1), signature, licenseVersion));

        var ex = await Assert.ThrowsAsync<LicenseNotValidException>(() => _service.ValidateAsync());
        Assert.Equal("Lizenz ist nicht gültig. Wenden Sie sich an den Support.", ex.Message);
        // Loaded though refused: the Id still serves as the web service's API key.
        Assert.Equal("6f1c0e44-3a5b-4c7e-9d2f-1b8a7e5c4d30", _service.Id);
    }

    [Fact]
    public async Task ExpiredLicenseIsRefused()
    {
        var xml = LicenseXml(DateTime.Now.AddDays(-1), ForeignSignature);
        await SetLicenseFile(xml);

        await Assert.ThrowsAsync<LicenseNotValidException>(() => _service.ValidateAsync());
        // Portable.Licensing is called directly with only the expiry check. This shows the date
        // alone fails, apart from the signature the service also rejects.
        var failures = Portable.Licensing.License.Load(new StringReader(xml)).Validate().ExpirationDate().AssertValidLicense();
        Assert.Equal("Licensing for this product has expired!", Assert.Single(failures).Message);
    }

    [Fact]
    public async Task ApprovalsOverviewShowsTheRefusedLicenseAndLoadsNothing()
    {
        await SetLicenseFile(LicenseXml(DateTime.Now.AddYears(1), null));
        var dialogs = new ConfirmingDialogService();
        // The document service fake reports the approval module as active, so loading goes as far
        // as the licence check.
        var vm = new ApprovalsOverviewViewModel(Path.GetTempPath(), "", true, null, new MemorySettings(),
            Fake<IDocumentService>.Create(new() { ["IsApprovalModuleActive"] = _ => true }), dialogs,
            Fake<IExternWebservice>.Create(), new JsonFileService(), _service);
        var closed = false;
        vm.RequestCloseDialog += (s, e) => closed = true;

        // The callback throws if it is ever called. The test therefore also proves that the full
        // overview never opens that dialog.
        await vm.LoadApprovalDataAsync(() => throw new InvalidOperationException("no dialog in the full overview"));

        Assert.True(closed);
        Assert.Empty(vm.ApprovalData);
        Assert.Equal("Lizenz ist nicht gültig. Wenden Sie sich an den Support.", Assert.Single(dialogs.Errors));
    }
}

/// <summary>
/// Tests in this collection run one after another, because they share the licence file and the
/// stored settings.
/// </summary>
[CollectionDefinition("AppData", DisableParallelization = true)]
public class AppDataCollection
{
}
