using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;
using Xunit;

namespace Archivar.Tests.License;

/// <summary>
/// Stored passwords go into Settings.xml encrypted with the customer key and read back the same.
/// </summary>
[Collection("AppData")]
public class SettingsPasswordTests : IDisposable
{
    private class CustomerKey(string key) : ICustomerSymmetricKeyService
    {
        public string Key => key;
        public void LoadKey() { }
    }

    private readonly string _settingsPath = new AppDataHandler("Welbevik", "Archivar").BuildPath("Settings.xml");

    public SettingsPasswordTests() => File.Delete(_settingsPath);

    public void Dispose() => File.Delete(_settingsPath);

    [Fact]
    public async Task PasswordsReadBackAfterSaveAndLoadWithTheCustomerKey()
    {
        var key = new CustomerKey("Kundenschluessel-1");
        var settings = new SettingsHandler(null, key)
        {
            Presets = [new MandantPreset { Name = "Muster", MandantPath = "/tmp/Muster", MandantPassword = "geheim-mandant" }],
            SMTPSettings = [new SMTPSetting { Id = Guid.NewGuid(), Password = "geheim-smtp" }],
            ExportData = new ExportFilingData { OptionalWebPassword = "geheim-web" }
        };
        await settings.SaveAsync();

        Assert.DoesNotContain("geheim", File.ReadAllText(_settingsPath));

        var loaded = new SettingsHandler(null, key);
        await loaded.LoadAsync();
        Assert.Equal("geheim-mandant", Assert.Single(loaded.Presets).MandantPassword);
        Assert.Equal("geheim-smtp", Assert.Single(loaded.SMTPSettings).Password);
        Assert.Equal("geheim-web", loaded.ExportData.OptionalWebPassword);

        var otherCustomer = new SettingsHandler(null, new CustomerKey("Kundenschluessel-2"));
        await otherCustomer.LoadAsync();
        Assert.NotEqual("geheim-mandant", Assert.Single(otherCustomer.Presets).MandantPassword);
    }
}
