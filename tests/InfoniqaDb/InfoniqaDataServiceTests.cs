/*
 * Tests the accounting database's data services against the local MariaDB from InfoniqaDbFixture.
 * xUnit builds a new class instance per test, so the constructor's Clear runs before each test,
 * which then inserts open items and postings through the fixture. The tests load them through the
 * payment-run, voucher and open-item services and the not-completed extractor. Mandant gives each
 * call SQL mandant settings with a fresh temp folder.
 */
using Archivar.Sage50.Commands.Data;
using Archivar.Tests.DataExtern;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.InfoniqaDb;
using Xunit;

namespace Archivar.Tests.InfoniqaDb;

/// <summary>009's data services and the not-completed postings of a SQL mandant, on the MariaDB stand-in.</summary>
[Collection("InfoniqaDb")]
public class InfoniqaDataServiceTests
{
    private readonly InfoniqaDbFixture _db;

    public InfoniqaDataServiceTests(InfoniqaDbFixture db)
    {
        _db = db;
        _db.Clear();
    }

    private static MandantSettings Mandant(string id, string previousYearPath = null)
    {
        // Each call creates a new temp folder, so mandants never share files.
        var settings = InfoniqaDbFixture.Settings(Directory.CreateTempSubdirectory("mandant").FullName);
        (settings.Id, settings.StartDate, settings.PreviousYearPath) = (id, new DateTime(2025, 1, 1), previousYearPath);
        return settings;
    }

    [Fact]
    public async Task PaymentRunSwapsInThePreviousYearAndAsksEachYearsMandantForTheStates()
    {
        _db.OffenerPosten("Kredi", "K-1", "2025-02-01", 100m, 7, 1, "Muster AG");
        _db.Buchung(11, 1, 2, "K-1", 100m);
        // K-0 carries an earlier date, so it belongs to the previous year's mandant.
        _db.OffenerPosten("Kredi", "K-0", "2024-11-30", 50m, 7, 2, "Alt AG");
        _db.Buchung(9, 1, 2, "K-0", 50m);
        var client = TestWebservice.NewClient(out _);
        // Saves states for M1 voucher 11, for M0 voucher 9, and a decoy for M1 voucher 9 with
        // comment "falsch".
        foreach (var (mandant, belegNr, comment) in new[] { ("M1", "11", "2025"), ("M0", "9", "2024"), ("M1", "9", "falsch") })
            await client.ResetApprovalStates(new MandantInfo { Id = mandant }, belegNr, comment, null, 0, false, 0, 0);
        var service = new ZahlungslaufDataService(client);

        var approvals = await service.LoadDataAsync("7", Mandant("M1", InfoniqaDbFixture.MandantFolder()), Mandant("M0"), null, null);

        Assert.Equal("Zahlungslauf 7", service.DisplayTitle);
        // Voucher 9 gets M0's comment rather than M1's decoy, so previous-year items are looked up
        // in the previous year's mandant.
        Assert.Equal(new[] { "11:K-1:2025", "9:K-0:2024" }, approvals.Select(a => $"{a.DocumentNr}:{a.InvoiceNr}:{a.ApprovalComment}"));
        Assert.All(approvals, a => Assert.Equal(ApprovalStateEnum.Approved, a.ResponsibleUserStates.Single().State));
        // Without the previous year's mandant its items stay, without states.
        var withoutPrevious = await service.LoadDataAsync("7", Mandant("M1"), null, null, null);
        // Without a previous mandant, voucher 9 is still listed but gets no comment; the decoy
        // under M1 is not used.
        Assert.Equal(new[] { "11:2025", "9:" }, withoutPrevious.Select(a => $"{a.DocumentNr}:{a.ApprovalComment}"));
        // An unknown run number throws a SageUIException.
        await Assert.ThrowsAsync<SageUIException>(() => service.LoadDataAsync("40000", Mandant("M1"), null, null, null));
    }

    [Fact]
    public async Task VoucherTakesItsLedgerFromTheDatabaseAndOpenItemTheDialogsLedger()
    {
        _db.OffenerPosten("Debi", "D-1", "2025-03-05", 80m, 0, 3, "Kunde GmbH");
        _db.Buchung(20, 1, 1, "D-1", 80m);
        _db.Buchung(21, 1, 2, "", 40m);
        var beleg = new BelegDataService();
        var op = new OPDataService();

        // The type given is Unbekannt, yet the voucher is found and its invoice number and vendor
        // come from the open item D-1.
        var voucher = Assert.Single(await beleg.LoadDataAsync(20, SageBuchungType.Unbekannt, Mandant("M1"), null, null, null));
        var openItem = Assert.Single(await op.LoadDataAsync("D-1", SageBuchungType.Debitor, Mandant("M1"), null, null, null));

        Assert.Equal(("Beleg 20", "D-1", "Kunde GmbH"), (beleg.DisplayTitle, voucher.InvoiceNr, voucher.Vendor));
        Assert.Equal(("OP D-1, Beleg 20", 80m), (op.DisplayTitle, openItem.Amount.Value));
        // Voucher 21 has no open item and returns nothing.
        Assert.Empty(await beleg.LoadDataAsync(21, SageBuchungType.FinanzBuchhaltung, Mandant("M1"), null, null, null));
        // D-1 is in the debitors' table, so asking the creditors' ledger returns nothing, and the
        // title then has no voucher number.
        Assert.Empty(await op.LoadDataAsync("D-1", SageBuchungType.kreditor, Mandant("M1"), null, null, null));
        Assert.Equal("OP D-1, Beleg ", op.DisplayTitle);
        await Assert.ThrowsAsync<SageUIException>(() => beleg.LoadDataAsync(null, SageBuchungType.Fibu, Mandant("M1"), null, null, null));
        await Assert.ThrowsAsync<SageUIException>(() => op.LoadDataAsync("", SageBuchungType.Debitor, Mandant("M1"), null, null, null));
    }

    [Fact]
    public async Task NotCompletedPostingsOfEachLedgerLeaveOutTheFiledPdfs()
    {
        var settings = Mandant("M1");
        settings.FilingPath = Directory.CreateTempSubdirectory("filing").FullName;
        settings.PrivateDocumentPath = Directory.CreateTempSubdirectory("private").FullName;
        // Vouchers 30 and 31 already have PDFs, in FilingPath and PrivateDocumentPath, and are
        // left out of both results.
        File.WriteAllText(Path.Combine(settings.FilingPath, "30.pdf"), "");
        File.WriteAllText(Path.Combine(settings.PrivateDocumentPath, "31.pdf"), "");
        // Postings on account 2010 come back with currency EUR; voucher 35 has no account and
        // comes back as CHF.
        _db.Execute("INSERT INTO Konto (m_KtoId, m_CurId) VALUES ('2010', 'EUR')");
        foreach (var (beleg, origin, opId, laufNr) in new[] { (30, 2, "K-30", 0), (31, 1, "D-31", 0), (32, 2, "K-32", 0), (33, 2, "K-33", 5), (34, 1, "D-34", 0), (36, 3, "A-36", 0) })
        {
            _db.OffenerPosten(origin == 1 ? "Debi" : "Kredi", opId, "2025-04-01", beleg, laufNr, beleg, "Firma " + beleg);
            _db.Buchung(beleg, 1, origin, opId, beleg, beleg.ToString(), text: "Text " + beleg, konto: "2010");
        }
        // Voucher 35 has two rows. Only the 7m row's amount is returned, and since it has no open
        // item its vendor is empty.
        _db.Buchung(35, 1, 0, "", 5m, "35", buchtype: 1);
        _db.Buchung(35, 2, 0, "", 7m, "35");
        // Voucher 37 has an empty document Id and shows up in neither result.
        _db.Buchung(37, 1, 2, "K-32", 9m, "");
        var extractor = new NotCompletedInvoiceDataExtractor(settings, new LogWriter());

        // Voucher 33 sits in payment run 5 and is missing from this call.
        var all = await extractor.GetNotCompletedBuchungenWithoutDocumentAsync(true, true, true, true, false);
        var kreditors = await extractor.GetNotCompletedBuchungenWithoutDocumentAsync(true, false, false, false, true);

        Assert.Equal(new[] { ("32", SageBuchungType.Kreditoren, "Firma 32", 32m, "EUR"), ("34", SageBuchungType.Debitoren, "Firma 34", 34m, "EUR"),
            ("35", SageBuchungType.Fibu, "", 7m, "CHF"), ("36", SageBuchungType.Anlagen, "Firma 36", 36m, "EUR") },
            all.Select(b => (b.DocumentNr, b.Type, b.Vendor, b.Amount, b.Currency)).OrderBy(b => b.DocumentNr));
        // The second call returns voucher 33, with its posting text as the vendor because it has
        // no person account.
        Assert.Equal(new[] { "32:Firma 32", "33:Text 33" }, kreditors.Select(b => $"{b.DocumentNr}:{b.Vendor}").OrderBy(s => s));
    }
}
