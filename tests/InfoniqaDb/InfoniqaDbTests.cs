/*
 * Integration tests that run the SQL extractors against a real database held by a shared fixture.
 * Each test seeds the tables it needs through the fixture's helpers, then checks what the
 * extractors return. Xunit builds the class again for every test, so the constructor's
 * clear-and-seed always runs before each test. The "InfoniqaDb" collection makes all tests that
 * use this fixture share one database.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.InfoniqaDb;
using Xunit;

namespace Archivar.Tests.InfoniqaDb;

[Collection("InfoniqaDb")]
public class InfoniqaDbTests
{
    private readonly InfoniqaDbFixture _db;

    /// <summary>
    /// Every test begins with an empty database plus two accounts: 2000 with an empty currency and
    /// 2010 in EUR. Bookings on 2010 show how an account's currency reaches the results.
    /// </summary>
    public InfoniqaDbTests(InfoniqaDbFixture db)
    {
        _db = db;
        _db.Clear();
        _db.Execute("INSERT INTO Konto (m_KtoId, m_CurId) VALUES ('2000', ''), ('2010', 'EUR')");
    }

    /// <summary>
    /// A new extractor is built on each access, with the fixture's connection string and the "dbo"
    /// schema.
    /// </summary>
    private static ApprovalSqlDataExtractor Approvals => new(InfoniqaDbFixture.ConnectionString, "dbo");

    [Fact]
    public async Task PaymentRunAndItsOpenItemsOfThePreviousYear()
    {
        // Payment run 7 holds K-1 and K-0. K-2 belongs to run 8, so it must not appear in the
        // result.
        _db.OffenerPosten("Kredi", "K-1", "2025-02-01", 100m, 7, 1, "Muster AG");
        _db.Buchung(11, 1, 2, "K-1", 100m, konto: "2010");
        // The extra name given here is the one expected as vendor, and K-0 has no booking. So the
        // expected row has document number 0 and the default currency CHF, while K-1 takes
        // document 11 and EUR from its booking on account 2010.
        _db.OffenerPosten("Kredi", "K-0", "2024-11-30", 50m, 7, 2, "Alt AG", "Alt AG Zweig");
        _db.OffenerPosten("Kredi", "K-2", "2025-02-02", 20m, 8, 1, "Muster AG");

        var run = await Approvals.GetApprovalsFromPaymentRunIdAsync(7);
        // This extractor is built from the mandant folder rather than a connection string. It
        // looks up the item by its open-item number alone.
        var previousYear = await new ApprovalSqlDataExtractor(InfoniqaDbFixture.MandantFolder()).GetApprovalsFromOpNrArrayAsync(new[] { "K-0" });

        Assert.Equal(new[] { "K-0:0:Alt AG Zweig:CHF:50", "K-1:11:Muster AG:EUR:100" },
            run.Select(a => $"{a.InvoiceNr}:{a.DocumentNr}:{a.Vendor}:{a.Currency}:{a.Saldo:0}").OrderBy(s => s));
        Assert.Equal(new DateTime(2024, 11, 30), Assert.Single(previousYear).InvoiceDate.ToUniversalTime().Date);
    }

    [Fact]
    public async Task ApprovalOfAVoucherAndOfAnOpenItemInTheirLedger()
    {
        _db.OffenerPosten("Debi", "D-1", "2025-03-05", 80m, 0, 3, "Kunde GmbH");
        _db.Buchung(20, 1, 1, "D-1", 80m);
        // Voucher 22 has two lines, one without an invoice number for 9 and one with R-22 for 8.
        // The ledger approval is expected to take the line that carries the number.
        _db.Buchung(22, 2, 0, "", 9m);
        _db.Buchung(22, 1, 0, "R-22", 8m);

        var debitor = await Approvals.GetApprovalFromBelegNrAsync(20, SageBuchungType.debitor);
        var fibu = await Approvals.GetApprovalFromBelegNrAsync(22, SageBuchungType.fibu);

        Assert.Equal(("D-1", "Kunde GmbH", 80m), (debitor.InvoiceNr, debitor.Vendor, debitor.Amount.Value));
        Assert.Equal(("R-22", "Fibu Buchung", 8m, "CHF"), (fibu.InvoiceNr, fibu.Vendor, fibu.Amount.Value, fibu.Currency));
        Assert.Equal(20, (await Approvals.GetApprovalFromOpNrAsync("D-1", SageBuchungType.Debitor)).DocumentNr);
        // The same open item is not found when the type is Unbekannt.
        Assert.Null(await Approvals.GetApprovalFromOpNrAsync("D-1", SageBuchungType.Unbekannt));
    }

    [Fact]
    public async Task VoucherWithoutOpenItemHasNoApprovalNorInvoiceData()
    {
        // Voucher 21 is a creditor booking with no open item behind it. Its account state is still
        // reported, but neither approval nor invoice data exists.
        _db.Buchung(21, 1, 2, "", 40m);
        var invoices = new InvoiceSqlDataExtractor(InfoniqaDbFixture.ConnectionString, "dbo");

        Assert.Equal(SageBuchungType.Kreditoren, (await invoices.GetDocumentAccountStateAsync(21)).Type);
        Assert.Null(await Approvals.GetApprovalFromBelegNrAsync(21, SageBuchungType.kreditor));
        Assert.Null(await invoices.GetInvoiceDocumentDataAsync(21, PelriroBuchungType.Kreditors));
    }

    [Fact]
    public async Task LedgerAndInvoiceDataOfAVoucher()
    {
        _db.OffenerPosten("Kredi", "K-60", "2025-07-01", 60m, 0, 1, "Muster AG");
        _db.Buchung(60, 1, 2, "K-60", 60m, konto: "2010");
        var invoices = new InvoiceSqlDataExtractor(InfoniqaDbFixture.ConnectionString, "dbo");

        var state = await invoices.GetDocumentAccountStateAsync(60, new ApprovalPelriroAccountsInfo(true, false, false));
        var info = await invoices.GetInvoiceDocumentDataAsync(60, PelriroBuchungType.Kreditors);

        Assert.Equal(PelriroBuchungType.Kreditors, state.Type);
        Assert.Equal(PelriroBuchungType.None, (await invoices.GetDocumentAccountStateAsync(60, new ApprovalPelriroAccountsInfo(false, true, true))).Type);
        Assert.Equal(("K-60", "Muster AG", 60m, "C60", "EUR"), (info.InvoiceNr, info.Vendor, info.DisplayAmount, info.Code, info.Currency));
        // An unreachable server is reported through hasErrors on the returned state; the call
        // itself does not throw.
        Assert.True((await new InvoiceSqlDataExtractor("Server=127.0.0.1;Port=1;Provider=MariaDB", "dbo").GetDocumentAccountStateAsync(60)).hasErrors);
    }

    [Fact]
    public void SettingsOfASqlMandantComeFromItsDatabase()
    {
        // Seeds one mandant row and four Ini settings. The asserts below show which of them come
        // back in the settings object.
        _db.Execute("INSERT INTO Mandant (m_Name, m_PfadVorjahr, m_DatumAnfang) VALUES ('Muster AG', '/mandant/2024', '2025-01-01'); " +
            "INSERT INTO Ini (section, [key], [value]) VALUES (600, 11, '/filing'), (600, 14, '1'), (600, 17, 'True|False|True'), (0, 70, '2')");
        var login = InfoniqaSqlBase.GetConnectionStringAndServerFromMandantFile(InfoniqaDbFixture.MandantFolder());

        var settings = new InfoniqaSettingsExtractor(login.Key, login.Value).GetDbSettings();

        Assert.Equal((true, InfoniqaDbFixture.ConnectionString, "dbo"), (settings.IsSqlMandant, settings.SqlConnectionString, settings.SqlDbName));
        Assert.Equal(("Muster AG", "/mandant/2024", new DateTime(2025, 1, 1), "/filing"), (settings.Name, settings.PreviousYearPath, settings.StartDate, settings.FilingPath));
        Assert.True(settings.IsOcrOpeningActive && settings.IsArchivingActive && settings.ApprovalSageAccounts.Fibu && !settings.IsPdfSignLtvDisabled);
        // A folder with no mandant file yields a null connection string.
        Assert.Null(InfoniqaSqlBase.GetConnectionStringAndServerFromMandantFile(Path.GetTempPath()).Key);
    }

    [Fact]
    public async Task LargeVoucherListReadsARangeAndKeepsOnlyTheAskedVouchers()
    {
        _db.OffenerPosten("Kredi", "K-7", "2025-05-01", 70m, 0, 1, "Muster AG");
        _db.Buchung(5, 1, 2, "K-7", 70m);
        _db.Buchung(6, 2, 0, "", 60m);
        _db.Buchung(6, 1, 0, "", 61m);
        _db.Buchung(7, 1, 0, "", 10m);
        // 1599 ids from 1 to 1600 without 7. Voucher 7 is in the database but was not asked for,
        // so it must be left out of the result.
        var ids = Enumerable.Range(1, 1600).Where(i => i != 7).ToArray();

        var approvals = await new ApprovalSqlDataExtractor(InfoniqaDbFixture.ConnectionString, "dbo").GetApprovalsFromDocumentNrListAsync(ids);

        // Voucher 6 has two lines, for 60 and 61, and the expected amount is 61. Voucher 5 is
        // matched to its open item K-7.
        Assert.Equal(new[] { "5:Muster AG:70", "6:Fibu Buchung:61" }, approvals.Select(a => $"{a.DocumentNr}:{a.Vendor}:{a.Amount:0}"));
    }
}
