/*
 * Checks that SettingsHandler writes its settings to the XML file in the temp AppData folder and
 * reads them back, and that PresetsService reflects preset changes after each save. The
 * constructor deletes that file, so every test starts from a missing file. Round trips go through
 * a second SettingsHandler instance, so only values that survived the file are checked. The static
 * getters are checked after that load as well.
 */
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;
using Xunit;

namespace Archivar.Tests.Core;

/// <summary>
/// xUnit runs the classes of one collection one after another, which matters because all of them
/// share one settings file.
/// </summary>
[Collection("AppData")]
public class SettingsTests
{
    public SettingsTests()
    {
        if (File.Exists(TempAppData.SettingsFile)) File.Delete(TempAppData.SettingsFile);
    }

    [Fact]
    public async Task SavedSettingsReadBackTheSame()
    {
        // The same key service is used for saving and loading, so values encrypted on save can be
        // decrypted on load.
        var keys = new FixedKeyService();
        var log = new RecordingExceptionUtility();
        var smtpId = Guid.NewGuid();
        var saved = new SettingsHandler(log, keys)
        {
            EmailAttachmentName = "{BelegNr}",
            EmailSubjectText = "Bitte prüfen",
            SelectAllPages = false,
            PreferDocumentCopy = true,
            ShowDocumentOpenModeDialog = false,
            IsLoggingActive = false,
            IsPelriroLoggingActive = true,
            AppTheme = AppTheme.Dark,
            Presets = new List<MandantPreset> { new MandantPreset { Name = "Muster AG", MandantPath = @"C:\Pelriro\Muster", AlternateFilingPath = "alt", DefaultInputPath = "in", MandantPassword = "geheim", SelectedApprovalGroupId = 7, SelectedSMTPSettingGuid = smtpId } },
            SMTPSettings = new List<SMTPSetting> { new SMTPSetting { Id = smtpId, HostOrIpAddress = "127.0.0.1", Username = "mail", Password = "pw", Port = 587, IsSSL = false, SenderEmailAddress = "a@b.ch" } },
            ExportData = new ExportFilingData { IsActive = true, IsWebUrl = true, Path = "http://127.0.0.1/export", OptionalWebUserName = "web", OptionalWebPassword = "webpw" },
        };
        // SaveAsync writes the main settings; the overview page size goes through its own call.
        await saved.SaveAsync();
        await saved.SaveApprovalsOverviewSettingsAsync(new ApprovalsOverviewSettings { OverviewPageSize = 120 });

        // The mandant password must not appear verbatim anywhere in the written file.
        Assert.DoesNotContain("geheim", File.ReadAllText(TempAppData.SettingsFile));

        var loaded = new SettingsHandler(log, keys);
        await loaded.LoadAsync();

        // The recording utility must have received nothing during save and load.
        Assert.Empty(log.Logged);
        // IsNewEncryption was never set on the saved instance, yet it reads back true.
        Assert.Equal(("{BelegNr}", "Bitte prüfen", false, true, false, false, true, AppTheme.Dark, true),
            (loaded.EmailAttachmentName, loaded.EmailSubjectText, loaded.SelectAllPages, loaded.PreferDocumentCopy, loaded.ShowDocumentOpenModeDialog, loaded.IsLoggingActive, loaded.IsPelriroLoggingActive, loaded.AppTheme, loaded.IsNewEncryption));
        var p = Assert.Single(loaded.Presets);
        // IsDefaultMandant was not set and comes back false.
        Assert.Equal(("Muster AG", @"C:\Pelriro\Muster", "alt", "in", "geheim", 7, smtpId, false), (p.Name, p.MandantPath, p.AlternateFilingPath, p.DefaultInputPath, p.MandantPassword, p.SelectedApprovalGroupId, p.SelectedSMTPSettingGuid, p.IsDefaultMandant));
        var s = Assert.Single(loaded.SMTPSettings);
        Assert.Equal((smtpId, "127.0.0.1", "mail", "pw", 587, false, "a@b.ch"), (s.Id, s.HostOrIpAddress, s.Username, s.Password, s.Port, s.IsSSL, s.SenderEmailAddress));
        var e = loaded.ExportData;
        Assert.Equal((true, true, "http://127.0.0.1/export", "web", "webpw"), (e.IsActive, e.IsWebUrl, e.Path, e.OptionalWebUserName, e.OptionalWebPassword));
        Assert.Equal(AppTheme.Dark, SettingsHandler.GetAppThemeStatic());
        Assert.True(SettingsHandler.GetIsPelriroLoggingActive());
        Assert.Equal(120, (await loaded.GetApprovalsOverviewSettingsAsync()).OverviewPageSize);
    }

    [Fact]
    public async Task MissingSettingsFileGivesDefaults()
    {
        var loaded = new SettingsHandler(null, new FixedKeyService());
        await loaded.LoadAsync();

        // With no file, the presets load as an empty list rather than null, and the theme falls
        // back to Light.
        Assert.Empty(loaded.Presets);
        Assert.Equal(AppTheme.Light, loaded.GetAppTheme());
        Assert.False(SettingsHandler.GetIsPelriroLoggingActive());
    }

    [Fact]
    public async Task PresetsAreAddedChangedRemovedAndOneIsDefault()
    {
        var settings = new SettingsHandler(null, new FixedKeyService());
        // The presets service reads through the same handler instance, so it sees every SaveAsync
        // below.
        var presets = new PresetsService(settings);
        await settings.LoadAsync();

        settings.Presets.Add(new MandantPreset { Name = "A", MandantPath = @"C:\m\a" });
        settings.Presets.Add(new MandantPreset { Name = "B", MandantPath = @"C:\m\b", IsDefaultMandant = true });
        settings.Presets.Add(new MandantPreset { Name = "C", MandantPath = @"C:\m\c" });
        await settings.SaveAsync();

        var list = (await presets.GetPresets()).ToList();
        // Order follows insertion, and here DisplayName is checked against the same values as
        // Name.
        Assert.Equal(new[] { "A", "B", "C" }, list.Select(x => x.DisplayName));
        Assert.Equal("B", Assert.Single(list, x => x.IsDefaultMandant).Name);

        // change A, remove C, make A the default
        settings.Presets.First(x => x.Name == "A").MandantPath = @"C:\m\a2";
        settings.Presets.RemoveAll(x => x.Name == "C");
        // Every preset's flag is rewritten, so exactly one default remains.
        settings.Presets.ForEach(x => x.IsDefaultMandant = x.Name == "A");
        await settings.SaveAsync();

        list = (await presets.GetPresets()).ToList();
        Assert.Equal(new[] { "A", "B" }, list.Select(x => x.Name));
        Assert.Equal(@"C:\m\a2", list[0].MandantPath);
        Assert.Equal("A", Assert.Single(list, x => x.IsDefaultMandant).Name);
        // The lookup by mandant path finds the preset that was left unchanged.
        Assert.Equal("B", (await settings.GetPresetFromMandantPathAsync(@"C:\m\b")).Name);
    }
}
