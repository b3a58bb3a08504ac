using Archivar.Pelriro.Commands.UI;
using Archivar.Pelriro.Commands.UI.Auxiliary;
using Archivar.Tests.DataExtern;
using Archivar.Tests.InfoniqaDb;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Services;
using Welbevik.Framework.UI.MVVM;
using Xunit;

namespace Archivar.Tests.Approvals;

/// <summary>
/// The approvals windows' view model on a SQL mandant of the database stand-in and on the web-service stand-in.
/// </summary>
[Collection("InfoniqaDb")]
public class ApprovalsOverviewViewModelTests
{
    private readonly InfoniqaDbFixture _db;
    private readonly string _mandantPath = InfoniqaDbFixture.MandantFolder();
    private readonly string _filingPath;
    private readonly ConfirmingDialogService _dialogs = new();
    /// <summary>
    /// Starts at 100 so that the test can see the page size change to 25 being saved.
    /// </summary>
    private readonly MemorySettings _settings = new() { ApprovalsOverviewSettings = new() { OverviewPageSize = 100 } };

    public ApprovalsOverviewViewModelTests(InfoniqaDbFixture db)
    {
        // xUnit makes a new instance for each test, and the InfoniqaDb collection runs its tests
        // one after another. So every test starts from cleared tables without racing the others.
        _db = db;
        _db.Clear();
        _filingPath = Directory.CreateDirectory(Path.Combine(_mandantPath, "Ablage")).FullName;
        // Ini 600/11 is the mandant's filing folder, where the view model looks for <voucher>.pdf.
        _db.Execute("INSERT INTO Mandant (m_Name, m_PfadVorjahr, m_DatumAnfang) VALUES ('Muster AG', '', '2025-01-01'); " +
            "INSERT INTO Ini (section, [key], [value]) VALUES (600, 11, @filing)", new { filing = _filingPath });
        // Payment run 7: voucher 11 (Muster AG) and voucher 12 (Beispiel GmbH).
        _db.OffenerPosten("Kredi", "K-1", "2025-02-01", 100m, 7, 1, "Muster AG");
        _db.Buchung(11, 1, 2, "K-1", 100m);
        _db.OffenerPosten("Kredi", "K-2", "2025-02-02", 20m, 7, 2, "Beispiel GmbH");
        _db.Buchung(12, 1, 2, "K-2", 20m);
    }

    private string MandantId => Path.GetFileName(_mandantPath);

    private ApprovalsOverviewViewModel NewViewModel(IExternWebservice webservice, bool fullOverview = false, string localFilePath = null) => new(
        _mandantPath, "", fullOverview, null,
        _settings,
        Fake<IDocumentService>.Create(new() { ["IsApprovalModuleActive"] = _ => true }),
        _dialogs,
        webservice, new JsonFileService(), Fake<ILicenseService>.Create(), localFilePath);

    /// <summary>Voucher 11 sent for approval to one user, who approves it with a comment to be handled.</summary>
    private async Task<Webservice> ApprovedWithComment()
    {
        var client = TestWebservice.NewClient(out var apiKey);
        // ChangeState.Added stores Vera as a new responsible user.
        await client.SaveApprovalSettings(new() { new((int)ChangeState.Added, new ResponsibleUser { Name = "Vera", Email = "vera@example.com" }) }, new());
        var users = (await client.LoadApprovalSettings()).ResponsibleUsers.ToList();
        // Only users with SendEmail set are mailed.
        users[0].SendEmail = true;
        await client.SendEmails(users, new MandantInfo { Id = MandantId, IncludeCommentState = true }, null, null, Path.Combine(_filingPath, "11.pdf"), "11", "", 0, false, 0, 0, null, null);
        var body = TestWebservice.Server.State.Emails.Last(e => e.ApiKey == apiKey).Body;
        // The mail lists one "label: url" line per state. The Approved link ends where the comment
        // text goes, so the escaped comment is appended to it.
        var link = body.Split(Environment.NewLine).Single(l => l.Contains("state=Approved")).Split(": ")[1];
        using var http = new HttpClient();
        (await http.GetAsync(link + Uri.EscapeDataString("Kostenstelle fehlt"))).EnsureSuccessStatusCode();
        return client;
    }

    [Fact]
    public async Task PaymentRunShowsItsVouchersWithStatesSearchedSortedAndPaged()
    {
        // The PDF must exist for the row's FilePath to resolve into the filing folder.
        File.WriteAllText(Path.Combine(_filingPath, "11.pdf"), "");
        var vm = NewViewModel(await ApprovedWithComment());
        var completed = false;
        vm.PelriroCompleted += (s, e) => completed = true;

        await vm.LoadApprovalDataAsync(() => (ApprovalPelriroWindow.Zahlungslauf, "7", SageBuchungType.None));

        Assert.True(completed);
        Assert.Empty(_dialogs.Errors);
        Assert.Equal("Genehmigungen - Zahlungslauf 7", vm.Title);
        // Voucher 12 was never sent for approval, so it shows as NotFound. The rows are sorted
        // first because their load order is not asserted.
        Assert.Equal(new[] { "11:Approved:1", "12:NotFound:1" }, vm.ApprovalData.Select(r => $"{r.BelegNr}:{r.Status}:{r.Frequency}").OrderBy(s => s));
        Assert.Equal(Path.Combine(_filingPath, "11.pdf"), vm.ApprovalData.Single(r => r.BelegNr == 11).Approval.FilePath);

        // false sorts descending.
        vm.ResortColumns("BelegNr", false);
        Assert.Equal(new[] { 12, 11 }, vm.ApprovalData.Select(r => r.BelegNr));
        // The search ignores case and matches the vendor name.
        vm.SearchText = "beispiel";
        Assert.Equal(12, Assert.Single(vm.ApprovalData).BelegNr);

        Assert.Equal(100, vm.PageSize);
        vm.PageSize = 25;
        await vm.SaveOverviewSettingsAsync();
        Assert.Equal(25, _settings.ApprovalsOverviewSettings.OverviewPageSize);
    }

    [Fact]
    public async Task CommentIsCompletedAndResetAtTheWebservice()
    {
        var client = await ApprovedWithComment();
        var vm = NewViewModel(client, fullOverview: true);
        // The throwing delegate proves the full overview never asks which window is open.
        await vm.LoadApprovalDataAsync(() => throw new InvalidOperationException("no dialog in the full overview"));
        var row = Assert.Single(vm.ApprovalData);
        async Task<ApprovalStateCommentEnum> ServerCommentState() => (await client.GetAllApprovalStates(MandantId)).Single().ResponsibleUserStates.Single().CommentState;

        await vm.CompleteComment(row.WorkflowId);
        Assert.Equal(ApprovalStateCommentEnum.Completed, await ServerCommentState());
        // The loaded row is updated in place too, without reloading.
        Assert.Equal(ApprovalStateCommentEnum.Completed, Assert.Single(vm.ApprovalData).Approval.ResponsibleUserStates.Single().CommentState);

        await vm.ResetComment(row.WorkflowId);
        Assert.Equal(ApprovalStateCommentEnum.Open, await ServerCommentState());
    }

    [Fact]
    public async Task ApprovalsOfALocalFileWithTheMandantPathFromTheFile()
    {
        var file = Path.Combine(_mandantPath, "Genehmigungen.json");
        File.WriteAllText(file, """
            {"ExportMandantApprovalData":{"MandantPath":"MANDANT","Approvals":[{"Id":5,"DocumentNr":11,"IsPreApproval":false,"ApprovalComment":"Bitte prüfen",
              "ApprovalStates":[{"Id":9,"IsPreApproval":false,"ResponsibleUserId":1,"Name":"Vera","Email":"vera@example.com","State":"Unapproved",
              "Comment":"falsch","CommentState":"None","Created":"01.03.25 10:00","Modified":"02.03.25 11:00"}]}]}}
            """.Replace("MANDANT", _mandantPath.Replace("\\", "\\\\")));
        Assert.Equal(_mandantPath, new JsonFileService().GetMandantPathFromLocalFile(file));
        var vm = NewViewModel(Fake<IExternWebservice>.Create(), true, file);

        // A local file supplies the data itself, so the window delegate must not be called.
        await vm.LoadApprovalDataAsync(() => throw new InvalidOperationException("no dialog for a local file"));

        var row = Assert.Single(vm.ApprovalData);
        Assert.Equal((5, 11, ApprovalStateEnum.Unapproved, "Bitte prüfen"), (row.WorkflowId, row.BelegNr, row.Status, row.Approval.ApprovalComment));
    }

    [Fact]
    public async Task NoDialogOpenNoNumberInItOrNoFileShowAnErrorAndClose()
    {
        async Task<bool> Closes(ApprovalsOverviewViewModel vm, ApprovalPelriroWindow window)
        {
            var closed = false;
            vm.RequestCloseDialog += (s, e) => closed = true;
            // A null number stands for a dialog whose number could not be read.
            await vm.LoadApprovalDataAsync(() => (window, null, SageBuchungType.None));
            return closed && !vm.ApprovalData.Any();
        }

        Assert.True(await Closes(NewViewModel(Fake<IExternWebservice>.Create()), ApprovalPelriroWindow.NotSupported));
        Assert.True(await Closes(NewViewModel(Fake<IExternWebservice>.Create()), ApprovalPelriroWindow.Zahlungslauf));
        Assert.True(await Closes(NewViewModel(Fake<IExternWebservice>.Create(), true, Path.Combine(_mandantPath, "fehlt.json")), ApprovalPelriroWindow.NotSupported));

        // One error per case, in the order the three cases ran: no window open, no run number,
        // missing local file.
        Assert.Equal(new[]
        {
            "In der Buchhaltung ist kein Zahlungslauf, Beleg oder Offener Posten geöffnet.",
            "Zahlungslauf-Nummer konnte nicht ermittelt werden!",
            "Die Datei " + Path.Combine(_mandantPath, "fehlt.json") + " wurde nicht gefunden.",
        }, _dialogs.Errors);
    }
}
