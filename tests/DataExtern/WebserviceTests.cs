/*
 * Runs the Webservice client against the local approval server from TestWebservice. Each test
 * registers its own Api-Key account, so saved users and approvals stay apart, while the server's
 * recorded e-mails and commands are shared and filtered by key, address or a before-count. The
 * usual path is: SaveTwoUsers stores users and a department, SendEmails makes the server record
 * one e-mail per selected user, Answer follows that e-mail's link as the recipient would, and the
 * Get calls read the states back.
 */
using System.Globalization;
using System.Net.Http;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.DataExtern.Webservice.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice.Response;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Framework.UI.MVVM;
using Xunit;

namespace Archivar.Tests.DataExtern;

/// <summary>
/// The collection definition disables parallel runs, which Answer and the command counts rely on.
/// </summary>
[Collection("ApprovalWebservice")]
public class WebserviceTests
{
    /// <summary>One department and two responsible users saved on the server; returns them as loaded back.</summary>
    private static async Task<ApprovalSettings> SaveTwoUsers(Webservice client)
    {
        // The same department instance goes into Anna's Departments and into the department list,
        // so the server can link them; the test at 191 checks that Anna's department Id matches.
        var department = new ResponsibleUserDepartment { Name = "Einkauf" };
        await client.SaveApprovalSettings(
            new List<KeyValuePair<int, ResponsibleUser>>
            {
                new((int)ChangeState.Added, new ResponsibleUser { Name = "Anna", Email = "anna@example.com", Departments = { department } }),
                new((int)ChangeState.Added, new ResponsibleUser { Name = "Beat", Email = "beat@example.com" }),
            },
            new List<KeyValuePair<int, ResponsibleUserDepartment>> { new((int)ChangeState.Added, department) });
        // Reloading gives the server-assigned Ids, which later updates, deletes and state changes
        // need.
        return await client.LoadApprovalSettings();
    }

    /// <summary>Follows the link in the e-mail that the stand-in recorded for this address.</summary>
    private static async Task Answer(string email, string state, string comment = "")
    {
        // Every test uses the same addresses, so Last picks the e-mail of the current test; this
        // holds only because tests in this collection run one at a time.
        var body = TestWebservice.Server.State.Emails.Last(e => e.To == email).Body;
        // Takes the single body line containing "state=" plus the state and keeps the text after
        // ": " as the link. The escaped comment is appended to its end.
        var link = body.Split(Environment.NewLine).Single(l => l.Contains("state=" + state)).Split(": ")[1];
        using var http = new HttpClient();
        (await http.GetAsync(link + Uri.EscapeDataString(comment))).EnsureSuccessStatusCode();
    }

    [Fact]
    public void SimpleParserKeepsSpacesCommasAndColonsOfTheContent()
    {
        // The content holds a comma, a colon and spaces, and the members are separated by a CR LF,
        // none of which may cut the content short.
        var response = new SimpleJsonResponseParser().Parse<string>("{ \"code\": \"RequestSucceeded\",\r\n \"content\": \"Beleg 4711, 12:30\" }");

        Assert.Equal((ResponseCodes.RequestSucceeded, "Beleg 4711, 12:30"), (response.Code, response.Content));
    }

    [Fact]
    public async Task ApprovalEmailsAreSentAndTheAnswersReadBack()
    {
        var client = TestWebservice.NewClient(out var apiKey);
        var users = (await SaveTwoUsers(client)).ResponsibleUsers.ToList();
        users.ForEach(u => u.SendEmail = true);
        var mandant = new MandantInfo { Id = "M1" };

        // Only users with SendEmail set get mail, here both of them. The document number "4711"
        // and comment "Bitte prüfen" are what GetApprovalStates returns as DocumentNr and
        // ApprovalComment.
        var result = await client.SendEmails(users, mandant, null, Convert.ToBase64String(new byte[] { 1, 2, 3 }), null, "4711", "Bitte prüfen", 0, false, 0, 0, "Rechnung", null);
        await Answer("anna@example.com", "Approved", "ok");
        // Only 4711 was sent, so the entry for 4712 comes back with no user states (checked at
        // 159).
        var approvals = await client.GetApprovalStates(new List<Approval> { new Approval { DocumentNr = 4711 }, new Approval { DocumentNr = 4712 } }, mandant.Id);

        Assert.Equal(EmailResponseResult.Success, result.ResponseResult);
        // Two e-mails for this key, one per user.
        Assert.Equal(2, TestWebservice.Server.State.Emails.Count(e => e.ApiKey == apiKey));
        var states = approvals[0].ResponsibleUserStates;
        Assert.Equal("Bitte prüfen", approvals[0].ApprovalComment);
        Assert.Equal(ApprovalStateEnum.Approved, states.Single(s => s.Name == "Anna").State);
        Assert.Equal("ok", states.Single(s => s.Name == "Anna").Comment);
        Assert.Equal(ApprovalStateEnum.Open, states.Single(s => s.Name == "Beat").State);
        Assert.NotEqual(DateTime.MinValue, states[0].Created);
        Assert.Empty(approvals[1].ResponsibleUserStates);
        // Beat never answered and is still Open, so not all states are completed.
        Assert.False(await client.AllApprovalStatesCompleted(mandant.Id));
    }

    [Fact]
    public async Task CommentStateOfAnAnswerIsCompleted()
    {
        var client = TestWebservice.NewClient(out _);
        var users = (await SaveTwoUsers(client)).ResponsibleUsers.Take(1).ToList();
        users[0].SendEmail = true;
        // With IncludeCommentState, an answer that carries a comment gets a comment state of Open
        // that can be marked completed.
        var mandant = new MandantInfo { Id = "M1", IncludeCommentState = true };
        // Passes a file path where the first test passed base64 content; the test only relies on
        // the e-mail being sent.
        await client.SendEmails(users, mandant, null, null, @"C:\Ablage\4711.pdf", "4711", "", 0, false, 0, 0, null, null);
        await Answer("anna@example.com", "Approved", "Kostenstelle fehlt");

        var state = (await client.GetAllApprovalStates(mandant.Id)).Single().ResponsibleUserStates.Single();
        Assert.Equal(ApprovalStateCommentEnum.Open, state.CommentState);
        Assert.True(state.ShowCommentStateCompleted);

        Assert.True(await client.SetApprovalStateCommentState(state.Id, ApprovalStateCommentEnum.Completed, false, mandant.Id));
        // The same state Id under another mandant returns false and leaves the state unchanged.
        Assert.False(await client.SetApprovalStateCommentState(state.Id, ApprovalStateCommentEnum.Completed, false, "M2"));
        state = (await client.GetAllApprovalStates(mandant.Id)).Single().ResponsibleUserStates.Single();
        Assert.Equal(ApprovalStateCommentEnum.Completed, state.CommentState);
    }

    [Fact]
    public async Task ResponsibleUsersAndDepartmentsAreSavedAndLoaded()
    {
        var client = TestWebservice.NewClient(out _);
        var loaded = await SaveTwoUsers(client);
        var department = loaded.Departments.Single();
        var anna = loaded.ResponsibleUsers.Single(u => u.Name == "Anna");
        Assert.True(department.Id > 0);
        Assert.Equal(department.Id, anna.Departments.Single().Id);

        // The pair key is the ChangeState cast to int: Beat is sent as Deleted and the renamed
        // department as Modified, in one call.
        department.Name = "Buchhaltung";
        var beat = loaded.ResponsibleUsers.Single(u => u.Name == "Beat");
        await client.SaveApprovalSettings(
            new List<KeyValuePair<int, ResponsibleUser>> { new((int)ChangeState.Deleted, beat) },
            new List<KeyValuePair<int, ResponsibleUserDepartment>> { new((int)ChangeState.Modified, department) });

        loaded = await client.LoadApprovalSettings();
        Assert.Equal("Anna", loaded.ResponsibleUsers.Single().Name);
        // The new name shows in Anna's DepartmentsString, so the user-department link survives the
        // rename.
        Assert.Equal("Buchhaltung", loaded.ResponsibleUsers.Single().DepartmentsString);
    }

    [Fact]
    public async Task PreApprovalIsCreatedUpdatedAndDeleted()
    {
        var client = TestWebservice.NewClient(out _);
        var users = (await SaveTwoUsers(client)).ResponsibleUsers.Take(1).ToList();
        users[0].SendEmail = true;
        var mandant = new MandantInfo { Id = "M1" };

        // The {PreApprovalId} placeholder in the attachment path is replaced by the Id the server
        // returns, as the check at 214 shows.
        var result = await client.SendEmails(users, mandant, null, null, @"C:\Ablage\{PreApprovalId}_Archivar-Vorgenehmigung.pdf", null, "Vorab", 0, true, 0, 0, "ignored", "Vorgenehmigung");
        var id = result.PreApprovalId.Value;
        Assert.EndsWith(id + "_Archivar-Vorgenehmigung.pdf", TestWebservice.Server.State.Emails.Last().Attachment);
        Assert.True(await client.PreApprovalMandantExistsAsync(id, "M1"));
        // No answer has arrived yet, so the state check is false.
        Assert.False(await client.CheckPreApprovalStateAsync(id, "M1"));

        await Answer("anna@example.com", "Approved");
        Assert.True(await client.CheckPreApprovalStateAsync(id, "M1"));
        Assert.True(await client.UpdatePreApprovalBelegNr("M1", id, "4711"));
        // Moving the pre-approval to M2 makes the lookup under M1 false.
        Assert.True(await client.UpdatePreApprovalMandantAsync(id, "M2"));
        Assert.False(await client.PreApprovalMandantExistsAsync(id, "M1"));
        // Passing type 2 is what returns the pre-approval here, with its own comment in
        // PreApprovalComment.
        var preApproval = (await client.GetAllApprovalStates("M2", type: 2)).Single();
        Assert.True(preApproval.IsPreApproval);
        Assert.Equal("Vorab", preApproval.PreApprovalComment);

        Assert.True(await client.DeletePreApproval("M2", id));
        // The second delete finds nothing and returns false.
        Assert.False(await client.DeletePreApproval("M2", id));
        Assert.False(await client.PreApprovalMandantExistsAsync(id, "M2"));
    }

    [Fact]
    public async Task CustomerKeyStaysTheSame()
    {
        var client = TestWebservice.NewClient(out _);
        var key = await client.GetCustomerSkey();
        Assert.False(string.IsNullOrEmpty(key));
        // A key service built over the same client reports the same key.
        Assert.Equal(key, new ExternCustomerSymmetricKeyService(client, null).Key);
        // A second account gets a different key, so the key belongs to the account.
        Assert.NotEqual(key, await TestWebservice.NewClient(out _).GetCustomerSkey());
    }

    [Fact]
    public async Task ApprovalDataExportedInOneCultureIsImportedInAnother()
    {
        var client = TestWebservice.NewClient(out _);
        var users = (await SaveTwoUsers(client)).ResponsibleUsers.ToList();
        users.ForEach(u => u.SendEmail = true);
        await client.SendEmails(users, new MandantInfo { Id = "M1" }, null, "AQID", null, "4711", "Bitte prüfen", 0, false, 0, 0, null, null);
        // The "Unapproved" link leads to the Rejected state checked at 270.
        await Answer("beat@example.com", "Unapproved", "falscher Betrag");
        var exported = await client.GetAllApprovalStates("M1");
        var mandantPath = Directory.CreateTempSubdirectory().FullName;
        var jsonFileService = new JsonFileService();

        var culture = CultureInfo.CurrentCulture;
        string json;
        try
        {
            // Exports under de-CH and imports under en-US, so dates and numbers written in one
            // culture must read back in the other.
            CultureInfo.CurrentCulture = new CultureInfo("de-CH");
            json = jsonFileService.GetApprovalDataExportJsonString(exported, new PresetViewModel(new MandantPreset { MandantPath = mandantPath }, (_, _) => { }), DateTime.Now, "tester");
            // Writes the exported JSON into the mandant folder; the file it leaves in Archiv_Dat
            // is read at 274.
            new MandantArchivingService().ArchiveMandant(mandantPath, "M1", json);
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            var imported = jsonFileService.CreateApprovalStatesFromJsonString(json, DateTime.Today);
            // This overload reads the states from the archived mandant folder instead of the live
            // data.
            var archived = await client.GetAllApprovalStates(mandantPath, "M1", true, DateTime.Today);

            Assert.True(new MandantArchivingService().IsMandantArchived(mandantPath));
            foreach (var approvals in new[] { imported, archived })
            {
                var states = approvals.Single().ResponsibleUserStates;
                Assert.Equal(4711, approvals.Single().DocumentNr);
                Assert.Equal(ApprovalStateEnum.Rejected, states.Single(s => s.Name == "Beat").State);
                Assert.Equal("falscher Betrag", states.Single(s => s.Name == "Beat").Comment);
                Assert.All(states, s => Assert.Equal(DateTime.Today, s.Created.Date));
            }
            Assert.Equal(mandantPath, jsonFileService.GetMandantPathFromLocalFile(Directory.GetFiles(Path.Combine(mandantPath, "Archiv_Dat")).Single()));
        }
        finally
        {
            // CurrentCulture belongs to the thread, so it is put back before other code on this
            // thread runs under en-US.
            CultureInfo.CurrentCulture = culture;
            Directory.Delete(mandantPath, true);
        }
    }

    [Fact]
    public async Task ExpiredKeyStopsEveryCall()
    {
        // The account expired yesterday.
        var client = TestWebservice.NewClient(out _, expiresOn: DateTime.Now.AddDays(-1));
        var ex = await Assert.ThrowsAsync<WebserviceException>(() => client.LoadApprovalSettings());
        Assert.Contains("abgelaufen", ex.Message);
        // After the first rejected call the client records that the key has expired, and the next
        // call also throws.
        Assert.True(client.IsAccessKeyExpired);
        await Assert.ThrowsAsync<WebserviceException>(() => client.GetCustomerSkey());
    }

    [Fact]
    public async Task NoNewLicenceIsFound()
    {
        var client = TestWebservice.NewClient(out _);
        var called = false;
        // No licence is found, so the download callback is not called; Key is false and Value
        // holds the message.
        var result = await client.GetNewLicense(path => { called = true; return Task.CompletedTask; });
        Assert.False(result.Key);
        Assert.Equal("Es wurde keine neue Lizenz gefunden", result.Value);
        Assert.False(called);
        // A new account has no approvals.
        Assert.Empty(await client.GetAllApprovalStates("M1"));
    }

    [Fact]
    public async Task FailedSaveIsTriedThreeTimesThenReported()
    {
        var client = TestWebservice.NewClient(out var apiKey, maxResponsibleUsers: 1);
        // Commands is shared by all tests, so only the increase from this point is counted.
        var before = TestWebservice.Server.Commands.Count(c => c == "SaveApprovalSettings");
        var withoutEmail = new List<KeyValuePair<int, ResponsibleUser>> { new((int)ChangeState.Added, new ResponsibleUser { Name = "Anna" }) };

        // A user without an e-mail address is rejected; the client posts three times before it
        // throws, as checked at 314.
        var ex = await Assert.ThrowsAsync<WebserviceException>(() => client.SaveApprovalSettings(withoutEmail, null));
        Assert.Contains("E-Mail", ex.Message);
        Assert.Equal(3, TestWebservice.Server.Commands.Count(c => c == "SaveApprovalSettings") - before);

        // The account allows one responsible user, so saving two raises ResponsibleUserException.
        await Assert.ThrowsAsync<ResponsibleUserException>(() => SaveTwoUsers(client));
        // Neither failed save left a user behind.
        Assert.Empty((await client.LoadApprovalSettings()).ResponsibleUsers);
    }

    [Fact]
    public async Task AFailureCodeIsSentOnceWithoutRetryAndReportedWhenTheResponseIsDiscarded()
    {
        // Only the account registration is needed; the returned client is not used.
        TestWebservice.NewClient(out var apiKey);
        var client = new CommandClient(apiKey);
        var before = TestWebservice.Server.Commands.Count(c => c == "Unbekannt");

        // With false, the failure code comes back in the response instead of throwing, and the
        // command is sent only once.
        Assert.Equal(ResponseCodes.RequestFailed, (await client.PostOnce("Unbekannt")).Code);
        Assert.Equal(1, TestWebservice.Server.Commands.Count(c => c == "Unbekannt") - before);
        // Without a typed response, the same failure becomes a WebserviceException that carries
        // the server's message.
        var ex = await Assert.ThrowsAsync<WebserviceException>(() => client.Post("Unbekannt"));
        Assert.Contains("Unbekannter Befehl", ex.Message);
    }

    /// <summary>Posts a bare command through the retry base, as the client's own calls do.</summary>
    private class CommandClient(string apiKey) : Webservice(Fake<ILicenseService>.Create(new() { ["get_Id"] = _ => apiKey }),
        new JsonResponseParser(null), null, null, new JsonFileService(), TestWebservice.Server.Address)
    {
        // A multipart form whose only field is "Command"; it is rebuilt for each attempt through
        // the factory.
        private static MultipartFormDataContent Form(string command) => new() { { new StringContent(command), "Command" } };

        public Task<CommandResponse<object>> PostOnce(string command) => PostAsyncWithRetry<object>(() => Form(command), false);

        public Task Post(string command) => PostAsyncWithRetry(() => Form(command));
    }
}
