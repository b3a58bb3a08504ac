/*
 * Opens the external-approval settings dialog against the test web service, adds a department, a
 * responsible user in it and an SMTP entry, saves, and then opens a new view model to check what
 * the server returns. Open builds every instance over the same client and in-memory settings, with
 * a license that allows five responsible users, which gives the 5 in the "1 / 5" count. The last
 * part removes both entries, saves again and checks that the server keeps neither.
 */
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.UI.Settings;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UI.Models;
using Xunit;

namespace Archivar.Tests.DataExtern;

[Collection("ApprovalWebservice")]
public class ExternSettingsDialogViewModelTests
{
    [Fact]
    public async Task UsersDepartmentsAndSMTPAreSavedAndLoadedBack()
    {
        // A new client of the test web service; its API key is not needed here.
        var client = TestWebservice.NewClient(out _);
        var settings = new MemorySettings();
        async Task<ExternSettingsDialogViewModel> Open()
        {
            var viewModel = new ExternSettingsDialogViewModel(settings, Fake<IPdfInteractor>.Create(),
                Fake<ILicenseService>.Create(new() { ["GetLicenseInfo"] = _ => new LicenseInfo { IsExternApprovalModulActive = true, MaxResponsibleUsers = 5 } }),
                new ExceptionUtility("test"), Fake<IAccounting>.Create(), Fake<IAccountingInterop>.Create(), client, Fake<IDocumentsSelector>.Create(),
                new JsonFileService(), Fake<ICustomerSymmetricKeyService>.Create(), "test") { DialogService = new ConfirmingDialogService() };
            await viewModel.Initialize();
            return viewModel;
        }

        var dialog = await Open();
        dialog.AddDepartmentCommand.Execute(null);
        dialog.SelectedDepartment.Name = "Einkauf";
        dialog.AddResponsibleUserCommand.Execute(null);
        dialog.SelectedResponsibleUser.Name = "Anna";
        dialog.SelectedResponsibleUser.Email = "anna@example.com";
        dialog.SelectedResponsibleUser.AddDepartment(dialog.SelectedDepartment);
        dialog.AddSMTPSettingCommand.Execute(null);
        dialog.SelectedSMTPSetting.HostOrIpAddress = "127.0.0.1";
        dialog.SelectedSMTPSetting.Port = 25;
        dialog.SelectedSMTPSetting.SenderEmailAddress = "archiv@example.com";
        // Saving must be allowed once the new entries are filled in.
        Assert.True(dialog.CanSave);
        await dialog.Save();

        dialog = await Open();
        var user = Assert.Single(dialog.ResponsibleUsers);
        Assert.Equal("anna@example.com", user.Email);
        Assert.Equal("Einkauf", Assert.Single(user.Departments).Name);
        Assert.Equal("1 / 5", dialog.ResponsibleUserCount);
        Assert.Equal("127.0.0.1", Assert.Single(dialog.SMTPSettings).HostOrIpAddress);
        // A freshly loaded dialog must count as unchanged.
        Assert.False(dialog.IsChanged);

        // A removed group goes from its user too, and both are deleted on the server.
        dialog.RemoveDepartmentCommand.Execute(null);
        Assert.Empty(dialog.SelectedResponsibleUser.Departments);
        dialog.RemoveResponsibleUserCommand.Execute(null);
        // This save sends both removals to the server.
        await dialog.Save();

        dialog = await Open();
        Assert.Empty(dialog.ResponsibleUsers);
        Assert.Empty(dialog.ResponsibleUserDepartments);
    }
}
