using FibuNT;
using System.Text.Json;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Accounting.Pelriro;
using Welbevik.Archivar.Pelriro.Auxiliary;
using Welbevik.Archivar.Pelriro.DMS;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.Shared;
using Xunit;

namespace Archivar.Tests.Approvals;

/// <summary>
/// The parts of the command handler and the DMS provider that the accounting program calls, on a mandant of its
/// stand-in (stubs/FibuNT) with voucher 120 filed and voucher 4711 booked.
/// </summary>
public class PelriroCommandsTests
{
    private readonly string _path = Directory.CreateTempSubdirectory("mandant").FullName;
    private readonly string _filing = Directory.CreateTempSubdirectory("ablage").FullName;

    public PelriroCommandsTests()
    {
        var data = new MandantData { Name = "Muster AG", Passwort = "geheim" };
        data.Ini["600/11"] = _filing;
        data.Ini["0/70"] = "2";
        data.Belege.Add(new Beleg { BelegNr = 4711, Buchungen = { new Buchung { Ursprung = 2 }, new Buchung { Ursprung = 2 } } });
        File.WriteAllText(Path.Combine(_path, Mandant.FileName), JsonSerializer.Serialize(data));
        File.WriteAllText(Path.Combine(_filing, "120.pdf"), "%PDF");
    }

    [Fact]
    public void DocumentPathOfAVoucherAndAVoucherWithoutFile()
    {
        Assert.Equal(Path.Combine(_filing, "120.pdf"), ArchivarSettings.GetDocumentFilePath(_path, "geheim", "120"));

        var result = new BelegOpener(new LogWriter(), "geheim").Open(_path, "121");
        Assert.False(result.Successful);
        Assert.Equal("Beleg 121 wurde nicht gefunden", result.Message);
    }

    [Fact]
    public async Task SaveDocumentLinksTheBookingAndSendsTheVoucherOverThePipe()
    {
        var received = new TaskCompletionSource<DocumentIdentifierEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        var interop = new AccountingInterop();
        interop.DocumentIdentifierReceived += (s, e) => { if (e.MandantPath == _path) received.TrySetResult(e); };
        var provider = new SageDMSProvider();

        // The pipe is per user: another test run of this user may take a message, so the voucher is saved again until it arrives.
        for (var i = 0; i < 10 && !received.Task.IsCompleted; i++)
        {
            provider.SaveDocument("", new object[] { _path, "geheim", "4711", "1", "" });
            await Task.WhenAny(received.Task, Task.Delay(3000));
        }
        interop.Close();

        Assert.Equal("4711", (await received.Task.WaitAsync(TimeSpan.FromSeconds(1))).DocumentIdentifier);
        var voucher = JsonSerializer.Deserialize<MandantData>(File.ReadAllText(Path.Combine(_path, Mandant.FileName))).Belege.Single();
        Assert.Equal(new string[] { null, "4711" }, voucher.Buchungen.Select(b => b.DocId));
        Assert.Equal(Environment.UserName, voucher.LastUserChanged);
    }
}
