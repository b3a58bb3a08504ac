using Dapper;
using MySqlConnector;
using Welbevik.Archivar.Sage50;
using Xunit;

namespace Archivar.Tests.InfoniqaDb;

/// <summary>
/// The MariaDB stand-in that .ci/run starts and loads. The fixture holds the schema's lock while the
/// tests run, so that another run's tests or schema load wait; each test empties the tables first.
/// </summary>
public sealed class InfoniqaDbFixture : IDisposable
{
    public const string ConnectionString = "Server=127.0.0.1;Port=3306;User ID=archivar;Password=archivar;Provider=MariaDB";
    private readonly MySqlConnection _db = new("Server=127.0.0.1;Port=3306;User ID=archivar;Password=archivar;Database=dbo");

    public InfoniqaDbFixture()
    {
        _db.Open();
        _db.ExecuteScalar("SELECT GET_LOCK('archivar_infoniqa_db', 600)");
    }

    public void Clear() => _db.Execute(
        "DELETE FROM Buchung; DELETE FROM OffenerPostenKredi; DELETE FROM OffenerPostenDebi; DELETE FROM PersonenkontoKredi; " +
        "DELETE FROM PersonenkontoDebi; DELETE FROM Konto; DELETE FROM Ini; DELETE FROM Mandant");

    public void Buchung(int beleg, int index, int origin, string opId, decimal amount, string docId = "", int fhaben = 1, int buchtype = 0,
        string konto = "", string text = "", string date = "2025-03-01") => _db.Execute(
        "INSERT INTO Buchung (beleg, [index], lastuserchanged, OpId, konto, origin, [date], amount, buchtype, fhaben, [text], DocId, code) " +
        "VALUES (@beleg, @index, 'anna', @opId, @konto, @origin, @date, @amount, @buchtype, @fhaben, @text, @docId, CONCAT('C', @beleg))",
        new { beleg, index, origin, opId, amount, docId, fhaben, buchtype, konto, text, date });

    /// <summary>An open item of the creditors' ("Kredi") or debitors' ("Debi") ledger, with its person account.</summary>
    public void OffenerPosten(string ledger, string opId, string date, decimal amount, int laufNr, int pkKey, string name, string name2 = "") => _db.Execute(
        $"INSERT INTO OffenerPosten{ledger} (m_OpId, m_OpDatum, m_Betrag, m_BetragFW, m_LzBetrag, m_LaufNr, m_PkKey) VALUES (@opId, @date, @amount, 0, @amount, @laufNr, @pkKey); " +
        $"INSERT IGNORE INTO Personenkonto{ledger} (m_PkKey, m_Bezeichnung, m_Bezeichnung2) VALUES (@pkKey, @name, @name2)",
        new { opId, date, amount, laufNr, pkKey, name, name2 });

    public void Execute(string sql, object param = null) => _db.Execute(sql, param);

    /// <summary>A mandant folder that names the stand-in in its MandantSql.ini.</summary>
    public static string MandantFolder()
    {
        var path = Directory.CreateTempSubdirectory("mandant").FullName;
        File.WriteAllLines(Path.Combine(path, "MandantSql.ini"), new[] { "ConnectionString=" + ConnectionString, "Database=dbo" });
        return path;
    }

    public static MandantSettings Settings(string mandantPath = null) => new()
    {
        MandantPath = mandantPath, IsSqlMandant = true, SqlConnectionString = ConnectionString, SqlDbName = "dbo",
    };

    public void Dispose() => _db.Dispose();
}

[CollectionDefinition("InfoniqaDb")]
public class InfoniqaDbCollection : ICollectionFixture<InfoniqaDbFixture>
{
}
