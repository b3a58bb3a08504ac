using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.InfoniqaDb;
using Xunit;

namespace Archivar.Tests.InfoniqaDb;

[Collection("InfoniqaDb")]
public class InfoniqaDbTests
{
    private readonly InfoniqaDbFixture _db;

    public InfoniqaDbTests(InfoniqaDbFixture db)
    {
        _db = db;
        _db.Clear();
        _db.Execute("INSERT INTO Konto (m_KtoId, m_CurId) VALUES ('2000', ''), ('2010', 'EUR')");
    }

    [Fact]
    public async Task LargeVoucherListReadsARangeAndKeepsOnlyTheAskedVouchers()
    {
        _db.OffenerPosten("Kredi", "K-7", "2025-05-01", 70m, 0, 1, "Muster AG");
        _db.Buchung(5, 1, 2, "K-7", 70m);
        _db.Buchung(6, 2, 0, "", 60m);
        _db.Buchung(6, 1, 0, "", 61m);
        _db.Buchung(7, 1, 0, "", 10m);
        var ids = Enumerable.Range(1, 1600).Where(i => i != 7).ToArray();

        var approvals = await new ApprovalSqlDataExtractor(InfoniqaDbFixture.ConnectionString, "dbo").GetApprovalsFromDocumentNrListAsync(ids);

        Assert.Equal(new[] { "5:Muster AG:70", "6:Fibu Buchung:61" }, approvals.Select(a => $"{a.DocumentNr}:{a.Vendor}:{a.Amount:0}"));
    }
}
