using ApprovalWebservice;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.UIServices;

namespace Archivar.Tests.DataExtern;

/// <summary>
/// The web service stand-in, started once on 127.0.0.1 (the client keeps its first address for the
/// process), and a client with a fresh Api-Key (licence Id) per test.
/// </summary>
internal static class TestWebservice
{
    private static readonly Lazy<ApprovalServer> _server = new(() => ApprovalServer.StartAsync().GetAwaiter().GetResult());

    public static ApprovalServer Server => _server.Value;

    public static Webservice NewClient(out string apiKey, DateTime? expiresOn = null, int maxResponsibleUsers = 10, IDialogService dialogService = null)
    {
        apiKey = Guid.NewGuid().ToString();
        Server.State.AddAccount(apiKey, expiresOn ?? DateTime.MaxValue, maxResponsibleUsers);
        return new Webservice(new KeyOnlyLicenseService(apiKey), new JsonResponseParser(null), dialogService, null, new JsonFileService(), Server.Address);
    }

    private class KeyOnlyLicenseService(string id) : ILicenseService
    {
        public string Id => id;
        public string BuildPath() => throw new NotSupportedException();
        public Task<LicenseInfo> GetLicenseInfo() => throw new NotSupportedException();
        public Task ValidateAsync() => throw new NotSupportedException();
        public Task SetLicense(string licenseFilePath) => throw new NotSupportedException();
    }
}

/// <summary>The tests against the stand-in share its recorded e-mails and commands, so they run one at a time and alone.</summary>
[Xunit.CollectionDefinition("ApprovalWebservice", DisableParallelization = true)]
public class ApprovalWebserviceCollection
{
}
