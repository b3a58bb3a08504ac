/*
 * Checks that a stored mandant password is tied to the key from the key service. Settings saved
 * under one customer key must not read back under another. A save made while no key is set must
 * leave the stored password as it was.
 */
using Archivar.Tests.Core;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Services;
using Xunit;

namespace Archivar.Tests.License;

/// <summary>
/// Stored passwords are bound to the customer key (the round trip with the same key is in Core/SettingsTests).
/// </summary>
[Collection("AppData")]
public class SettingsPasswordTests
{
    [Fact]
    public async Task PasswordDoesNotReadBackWithAnotherCustomersKey()
    {
        // Saves a preset with a password under key 1. A second handler then loads the same stored
        // settings under key 2.
        var saved = new SettingsHandler(null, new FixedKeyService { Key = "Kundenschluessel-1" })
        {
            Presets = [new MandantPreset { Name = "Muster", MandantPath = "/tmp/Muster", MandantPassword = "geheim" }]
        };
        await saved.SaveAsync();

        var otherCustomer = new SettingsHandler(null, new FixedKeyService { Key = "Kundenschluessel-2" });
        await otherCustomer.LoadAsync();
        // The password may come back changed or empty; the test only requires that it is not the
        // plain original.
        Assert.NotEqual("geheim", Assert.Single(otherCustomer.Presets).MandantPassword);
    }

    [Fact]
    public async Task SavingWithoutTheCustomerKeyKeepsTheStoredPassword()
    {
        var keys = new FixedKeyService { Key = "Kundenschluessel-1" };
        var settings = new SettingsHandler(null, keys)
        {
            Presets = [new MandantPreset { Name = "Muster", MandantPath = "/tmp/Muster", MandantPassword = "geheim" }]
        };
        await settings.SaveAsync();
        // The second save runs with no key at all. Loading again under key 1 must still give the
        // original password, so the keyless save did not overwrite it.
        keys.Key = null;
        await settings.SaveAsync();

        keys.Key = "Kundenschluessel-1";
        var loaded = new SettingsHandler(null, keys);
        await loaded.LoadAsync();
        Assert.Equal("geheim", Assert.Single(loaded.Presets).MandantPassword);
    }
}
