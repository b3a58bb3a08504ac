/*
 * Round-trips the app's settings through an export file. It saves a subject text and one preset,
 * exports them to a temp folder, then changes both and saves again. It then imports the export and
 * reloads, expecting the exported subject back and the presets of both states merged. The real
 * Settings.xml in the app data folder is overwritten, so it is backed up first and restored or
 * deleted at the end.
 */
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.Security;
using Welbevik.Archivar.Services;
using Xunit;

namespace Archivar.Tests.DataExtern;

[Collection("AppData")]
public class SettingsExportTests
{
    [Fact]
    public async Task ExportedSettingsAreImportedWithTheCurrentPresetsKept()
    {
        var settingsFile = new AppDataHandler("Welbevik", "Archivar").BuildPath("Settings.xml");
        // Null means no settings file existed, so the finally block deletes the file instead of
        // restoring it.
        var backup = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null;
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var settings = new SettingsHandler(null, Fake<ICustomerSymmetricKeyService>.Create());
            settings.EmailSubjectText = "Genehmigung {BelegNr}";
            settings.Presets = new List<MandantPreset> { new MandantPreset { Name = "Muster", MandantPath = Path.Combine(folder, "M1") } };
            await settings.SaveAsync();
            settings.ImportExport(folder, false);
            // Assert.Single fails unless the export wrote exactly one matching file into the fresh
            // folder.
            var exported = Assert.Single(Directory.GetFiles(folder, "Archivar_Einstellungen_*.xml"));

            settings.EmailSubjectText = "anders";
            settings.Presets = new List<MandantPreset> { new MandantPreset { Name = "Neu", MandantPath = Path.Combine(folder, "M2") } };
            await settings.SaveAsync();
            settings.ImportExport(exported, true);
            await settings.LoadAsync();

            Assert.Equal("Genehmigung {BelegNr}", settings.EmailSubjectText);
            // Sorted, because the test only checks the merged names, not their order.
            Assert.Equal(new[] { "Muster", "Neu" }, settings.Presets.Select(p => p.Name).OrderBy(n => n));
            // Assert.Throws matches the exact type, so the missing file must raise a plain
            // Exception.
            Assert.Throws<Exception>(() => settings.ImportExport(Path.Combine(folder, "fehlt.xml"), true));
        }
        finally
        {
            if (backup != null)
                File.WriteAllText(settingsFile, backup);
            else
                File.Delete(settingsFile);
            Directory.Delete(folder, true);
        }
    }
}
