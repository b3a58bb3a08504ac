/*
 * Runs NoERPInteraction through the call order of a filing: DetermineDestinationPathAsync,
 * CheckAccountStateAsync, ShowPrepareVendorInvoiceDialogAsync, then FinalizeFile where used, and
 * finally ExecuteWebRequestsAsync, with the shared test web service as the backend. The first test
 * sends a pre-approval to one chosen user, reads the mail the server recorded, follows its
 * approval link over HTTP and checks that the filed file may then be processed. The second files
 * two vouchers with export active and checks that the exported file lists users only for the
 * voucher whose account state needs approval.
 */
using Archivar.DataExtern.Services;
using Archivar.DataExtern.Webservice;
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Services;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Settings;
using Welbevik.Framework.UI.MVVM;
using Xunit;

namespace Archivar.Tests.DataExtern;

[Collection("ApprovalWebservice")]
public class NoERPInteractionTests
{
    [Fact]
    public async Task PreApprovalIsSentToTheChosenUserAndFiledOnceApproved()
    {
        var webservice = TestWebservice.NewClient(out var apiKey);
        // Two users are added on the server; the selector below ticks only one of them.
        await webservice.SaveApprovalSettings(new List<KeyValuePair<int, ResponsibleUser>>
        {
            new((int)ChangeState.Added, new ResponsibleUser { Name = "Anna", Email = "anna@example.com" }),
            new((int)ChangeState.Added, new ResponsibleUser { Name = "Beat", Email = "beat@example.com" }),
        }, null);
        // Used as both mandant and filing path, and deleted at the end of the test.
        var filingPath = Directory.CreateTempSubdirectory().FullName;
        var mandant = new MandantInfo { Id = "M1", Name = "Muster AG", MandantPath = filingPath, FilingPath = filingPath };
        // The user ticks Anna in the dialog and writes a comment.
        var selector = Fake<IApprovalSelector>.Create(new()
        {
            ["GetApprovalSelection"] = a =>
            {
                ((List<ResponsibleUser>)a[1]).Single(u => u.Name == "Anna").SendEmail = true;
                // StartProcess lets the approval go ahead, and the subject reappears in the mail
                // subject checked below.
                return new ApprovalSelectionResult { StartProcess = true, Comment = "Bitte vorab prüfen", PreApprovalSubject = "Büromaterial" };
            }
        });
        var settings = new MemorySettings { Preset = new MandantPreset { Name = "Muster" } };
        var erp = new NoERPInteraction(Fake<IAccounting>.Create(), Fake<IExceptionUtility>.Create(), Fake<IPdfHandler>.Create(), settings,
            new ConfirmingDialogService(), Fake<ICustomerSymmetricKeyService>.Create(), selector, webservice, new JsonFileService());

        // A pre-approval has no voucher number; the returned path is where the document is to be
        // written.
        var path = await erp.DetermineDestinationPathAsync(mandant, null, null, false, ProcessingType.ArchivePreapproved, 0, null);
        // Three bytes, so the attachment text can be matched on its size.
        File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
        await erp.CheckAccountStateAsync();
        await erp.ShowPrepareVendorInvoiceDialogAsync(null, 0, 0, false, true);
        erp.FinalizeFile(path);
        await erp.ExecuteWebRequestsAsync(false);

        // Exactly one file remains in the folder: the filed pre-approval under its final name.
        var filed = Directory.GetFiles(Path.GetDirectoryName(path)).Single();
        // The server records mails of all clients, and the API key picks out this test's single
        // mail.
        var email = TestWebservice.Server.State.Emails.Single(e => e.ApiKey == apiKey);
        Assert.Equal("anna@example.com", email.To);
        Assert.Equal("Vorgenehmigung: Büromaterial", email.Subject);
        Assert.Contains("3 Bytes", email.Attachment);
        // Exactly one approval state of the requested type exists for M1, and its Id forms the
        // filed file's name.
        var preApproval = (await webservice.GetAllApprovalStates("M1", type: 2)).Single();
        Assert.Equal(preApproval.Id + "_Archivar-Vorgenehmigung.pdf", Path.GetFileName(filed));
        Assert.Equal("Bitte vorab prüfen", preApproval.PreApprovalComment);

        // The pre-approved file can be filed once Anna has approved it.
        await Assert.ThrowsAsync<ApplicationException>(() => erp.CanProcessPreApprovalAsync("M1", filed));
        // Takes the single body line holding the approved-state link, after ": "; requesting it
        // records the approval on the server.
        var link = email.Body.Split(Environment.NewLine).Single(l => l.Contains("state=Approved")).Split(": ")[1];
        using (var http = new HttpClient())
            (await http.GetAsync(link)).EnsureSuccessStatusCode();
        // After the approval the same call succeeds instead of throwing.
        Assert.True(await erp.CanProcessPreApprovalAsync("M1", filed));
        Directory.Delete(filingPath, true);
    }

    [Fact]
    public async Task AVoucherThatSkipsApprovalExportsNoUsersOfTheVoucherBefore()
    {
        var webservice = TestWebservice.NewClient(out _);
        await webservice.SaveApprovalSettings(new List<KeyValuePair<int, ResponsibleUser>> { new((int)ChangeState.Added, new ResponsibleUser { Name = "Anna", Email = "anna@example.com" }) }, null);
        var folder = Directory.CreateTempSubdirectory().FullName;
        var mandant = new MandantInfo { Id = "M1", MandantPath = folder, FilingPath = folder, EmailSendOnlyPathToDocument = true, ApprovalSageAccountsInfo = new ApprovalPelriroAccountsInfo(true, false, false) };
        // Voucher 4711 is a creditor invoice and goes through approval; 4712 is a ledger booking, which does not.
        var accounting = Fake<IAccounting>.Create(new()
        {
            ["GetDocumentAccountStateAsync"] = a => new PelriroDocumentAccountState { Type = (string)a[1] == "4711" ? PelriroBuchungType.Kreditors : PelriroBuchungType.Fibu },
            ["GetInvoiceDocumentInformationAsync"] = a => new InvoiceDocumentInformation()
        });
        var selector = Fake<IApprovalSelector>.Create(new()
        {
            ["GetApprovalSelection"] = a => { ((List<ResponsibleUser>)a[1]).ForEach(u => u.SendEmail = true); return new ApprovalSelectionResult { StartProcess = true }; }
        });
        var settings = new MemorySettings { Preset = new MandantPreset(), ExportData = new ExportFilingData { IsActive = true } };
        var erp = new NoERPInteraction(accounting, Fake<IExceptionUtility>.Create(), Fake<IPdfHandler>.Create(), settings,
            new ConfirmingDialogService(), Fake<ICustomerSymmetricKeyService>.Create(), selector, webservice, new JsonFileService());

        // One instance handles both vouchers in turn, so users carried over from 4711 would appear
        // in the export of 4712.
        foreach (var voucher in new[] { "4711", "4712" })
        {
            // A separate export folder per voucher, so each yields exactly one file to read.
            settings.ExportData.Path = Path.Combine(folder, voucher);
            await erp.DetermineDestinationPathAsync(mandant, voucher, null, false, ProcessingType.ArchivalFile, 0, null);
            await erp.CheckAccountStateAsync();
            await erp.ShowPrepareVendorInvoiceDialogAsync(null, 0, 0, false, true);
            await erp.ExecuteWebRequestsAsync(false);
        }

        Assert.Contains("Anna", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "4711")).Single()));
        Assert.DoesNotContain("Anna", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "4712")).Single()));
        Directory.Delete(folder, true);
    }
}
