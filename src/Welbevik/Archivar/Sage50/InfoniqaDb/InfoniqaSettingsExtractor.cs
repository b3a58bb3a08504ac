/*
 * Reads a SQL mandant's archiving settings synchronously over one connection. The single
 * dbo.Mandant row is mapped by Dapper onto MandantSettings, and every dbo.Ini row is loaded into a
 * dictionary keyed by section and key. A local lookup then fills each setting from that
 * dictionary. The result is marked as a SQL mandant and carries the connection string and database
 * name it was read from.
 */
using Dapper;
using Welbevik.Archivar.Auxiliary;
using System.Collections.Generic;
using System.Linq;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    /// <summary>
    /// Reads a SQL mandant's archiving settings: the values the COM interface reads with IniLesen
    /// are the rows of dbo.Ini, the mandant's name, previous year and start date are dbo.Mandant.
    /// </summary>
    public class InfoniqaSettingsExtractor : InfoniqaSqlBase
    {
        public InfoniqaSettingsExtractor(string connectionString, string db) : base(connectionString, db)
        {
        }

        public MandantSettings GetDbSettings()
        {
            // The connection is opened by blocking on the asynchronous call and is disposed when
            // the block ends, after both queries.
            using (var con = GetConnectionAsync().GetAwaiter().GetResult())
            {
                // With no dbo.Mandant row the query gives null, so an empty MandantSettings is
                // used and the Ini values are still applied.
                var settings = con.Db.QueryFirstOrDefault<MandantSettings>(
                    "SELECT m_Name AS Name, m_PfadVorjahr AS PreviousYearPath, m_DatumAnfang AS StartDate FROM dbo.Mandant") ?? new MandantSettings();
                // ToDictionary throws if two rows share a section and key, so the whole read then
                // fails.
                Dictionary<(int, int), string> ini = con.Db.Query("SELECT section, [key], [value] FROM dbo.Ini")
                    .ToDictionary(r => ((int)r.section, (int)r.key), r => (string)r.value);
                // An absent pair gives null, so every flag compared with "1" reads false and the
                // string settings stay null.
                string IniLesen(int section, int key) => ini.TryGetValue((section, key), out var value) ? value : null;

                // The same keys and meanings as MandantObj reads through COM
                settings.FilingPath = IniLesen(600, 11);
                settings.PrivateDocumentPath = ArchivarVersionHelper.IsExternArchivar() ? IniLesen(600, 12) : null;
                settings.OldMandantId = IniLesen(600, 13);
                settings.IsOcrOpeningActive = IniLesen(600, 14) == "1";
                settings.IsPdfSignLtvDisabled = IniLesen(600, 15) == "1";
                settings.IsMandantApprovalInactive = IniLesen(600, 16) == "1";
                settings.ApprovalSageAccounts = new ApprovalSageAccounts(IniLesen(600, 17));
                settings.IsMandantPreApprovalActive = IniLesen(600, 18) == "1";
                settings.IncludeCommentState = IniLesen(600, 19) == "1";
                settings.EmailSendOnlyPathToDocument = IniLesen(600, 20) == "1";
                // This flag is true only for the value "2"; any other value, or a missing one,
                // means off.
                settings.IsArchivingActive = IniLesen(0, 70) == "2";
                settings.IsSqlMandant = true;
                settings.SqlConnectionString = ConnectionString;
                settings.SqlDbName = DbName;
                return settings;
            }
        }
    }
}
