/*
 * Exercises the export of postings that reference a voucher number as DocId yet have no PDF of
 * that number in the mandant's filing folder, and reads the resulting Excel workbook back with
 * ClosedXML. The constructor gives each test instance a fresh filing folder holding only 120.pdf,
 * so voucher 120 counts as filed in every test. Export builds the view model for a mandant path,
 * runs ExportAsync and opens the written file. One test goes through it with rows inserted into
 * the SQL fixture, the other with a JSON mandant file written to a temp folder.
 */
using Archivar.Pelriro.Commands.UI;
using Archivar.Tests.InfoniqaDb;
using ClosedXML.Excel;
using FibuNT;
using System.Text.Json;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Sage50.Auxiliary;
using Xunit;

namespace Archivar.Tests.Approvals;

/// <summary>
/// The export window's view model: postings that carry their voucher as DocId but have no filed PDF, from a SQL mandant
/// (the MariaDB stand-in) and from a mandant of the accounting program's COM stand-in (stubs/FibuNT).
/// </summary>
[Collection("InfoniqaDb")]
public class ExportNotCompletedInvoicesTests
{
    /// <summary>
    /// Shared by the whole InfoniqaDb collection, so the SQL test clears it before inserting its
    /// rows.
    /// </summary>
    private readonly InfoniqaDbFixture _db;
    /// <summary>
    /// The mandant points at this folder through the ini entry of section 600, key 11, which both
    /// tests set.
    /// </summary>
    private readonly string _filing = Directory.CreateTempSubdirectory("ablage").FullName;
    private readonly string _exportFile = Path.Combine(Directory.CreateTempSubdirectory("export").FullName, "offen.xlsx");

    public ExportNotCompletedInvoicesTests(InfoniqaDbFixture db)
    {
        _db = db;
        // Only voucher 120 has a PDF, so postings with DocId 120 are left out of every export
        // below.
        File.WriteAllText(Path.Combine(_filing, "120.pdf"), "%PDF");
    }

    private async Task<XLWorkbook> Export(string mandantPath, bool exportDebitors, bool exportOthers = false)
    {
        var vm = new ExportNotCompletedInvoicesViewModel(mandantPath, "geheim", false, new LogWriter(), null, null)
        {
            ExportDebitors = exportDebitors, ExportOthers = exportOthers, ExportFilePath = _exportFile
        };
        // StatusText is the assertion message, so a failed export reports the view model's own
        // reason.
        Assert.True(await vm.ExportAsync(), vm.StatusText);
        return new XLWorkbook(_exportFile);
    }

    [Fact]
    public async Task PostingsWithoutFiledPdfOfASqlMandantGoToOneSheetPerLedger()
    {
        // Clear first, because the fixture's tables outlive a single test of the collection.
        _db.Clear();
        _db.Execute("INSERT INTO Mandant (m_Name, m_PfadVorjahr, m_DatumAnfang) VALUES ('Muster AG', '', '2025-01-01'); " +
            "INSERT INTO Ini (section, [key], [value]) VALUES (600, 11, @filing), (0, 70, '2')", new { filing = _filing });
        _db.OffenerPosten("Kredi", "K-1", "2025-03-01", 100m, 0, 1, "Filed AG");
        _db.Buchung(120, 1, 2, "K-1", 100m, docId: "120");
        _db.OffenerPosten("Kredi", "K-2", "2025-03-02", 50m, 0, 2, "Lieferant AG");
        _db.Buchung(121, 1, 2, "K-2", 50m, docId: "121");
        _db.OffenerPosten("Kredi", "K-3", "2025-03-03", 70m, 0, 2, "Lieferant AG");
        // No docId: this posting is not linked to a voucher, so it is not expected in the export.
        _db.Buchung(122, 1, 2, "K-3", 70m);
        // Unlike the other postings, this one passes 5 instead of 0, which is what sets it apart
        // as the payment-run posting named in the check comment.
        _db.OffenerPosten("Kredi", "K-4", "2025-03-04", 10m, 5, 2, "Lieferant AG");
        _db.Buchung(123, 1, 2, "K-4", 10m, docId: "123");
        _db.OffenerPosten("Debi", "D-1", "2025-03-05", 20m, 0, 3, "Kunde AG");
        _db.Buchung(130, 1, 1, "D-1", 20m, docId: "130");

        using var book = await Export(InfoniqaDbFixture.MandantFolder(), true);

        // 120 is filed, 122 is not linked, 123 belongs to a payment run.
        var kreditoren = book.Worksheet("Kreditoren");
        // A1 holds the ledger name with the count of listed postings; with 120, 122 and 123
        // excluded only 121 remains, so the count is 1.
        Assert.Equal("Kreditoren (1)", kreditoren.Cell("A1").GetString());
        // Data rows start at row 6; column A holds the voucher number and column C the name of the
        // personal account.
        Assert.Equal(("121", "Lieferant AG"), (kreditoren.Cell("A6").GetString(), kreditoren.Cell("C6").GetString()));
        Assert.Equal("130", book.Worksheet("Debitoren").Cell("A6").GetString());
    }

    [Fact]
    public async Task PostingsWithoutFiledPdfOfACOMMandant()
    {
        var path = Directory.CreateTempSubdirectory("mandant").FullName;
        var data = new MandantData { Name = "Muster AG", Passwort = "geheim", DatumAnfang = new DateTime(2025, 1, 1) };
        data.Ini["600/11"] = _filing;
        data.Belege.Add(new Beleg { BelegNr = 120, Buchungen = { new Buchung { Ursprung = 2, OpNr = "R-1", DocId = "120", Betrag = 5m } } });
        data.Belege.Add(new Beleg { BelegNr = 121, Buchungen = { new Buchung { Ursprung = 2, OpNr = "R-2", DocId = "121", Betrag = 80m } } });
        // Origin 3 with no OpNr, unlike the two others, so it appears only once ExportOthers is
        // on.
        data.Belege.Add(new Beleg { BelegNr = 125, Buchungen = { new Buchung { Ursprung = 3, DocId = "125", Betrag = 9m } } });
        // Only R-2 has an open-item set, which ties it to personal account 31 and so to the name
        // checked in column C.
        data.OffenePosten.Add(new OpSet { OpNr = "R-2", PkNr = 31, BetragFaktura = 80m });
        data.Personenkonten[31] = "Lieferant GmbH";
        File.WriteAllText(Path.Combine(path, Mandant.FileName), JsonSerializer.Serialize(data));

        // Debtors and others are both off, so the workbook holds exactly one sheet.
        using var book = await Export(path, false);

        var kreditoren = Assert.Single(book.Worksheets);
        Assert.Equal("Kreditoren (1)", kreditoren.Cell("A1").GetString());
        Assert.Equal(("121", "Lieferant GmbH"), (kreditoren.Cell("A6").GetString(), kreditoren.Cell("C6").GetString()));

        // Others with two ledgers: each ledger's reading takes the other posting; it is listed once.
        using var withOthers = await Export(path, true, exportOthers: true);
        Assert.Equal("Anlagen (1)", withOthers.Worksheet("Anlagen").Cell("A1").GetString());

        // The Sage50 reader with others and two ledgers: each ledger's reading takes the other posting; it is listed once.
        var reader = new Welbevik.Archivar.Sage50.KreditorsObj(path, "geheim", new PelriroFilingPath { MandantFilingPath = _filing }, true, true, false, true, new LogWriter());
        // Order() sorts the voucher numbers so the check does not depend on reading order; 120 is
        // absent because its PDF exists.
        Assert.Equal(new[] { "121", "125" }, reader.GetNotCompletedBuchungenWithoutDocument(false).Select(b => b.DocumentNr).Order());
    }
}
