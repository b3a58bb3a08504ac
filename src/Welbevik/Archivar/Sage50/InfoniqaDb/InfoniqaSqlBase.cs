using Microsoft.Data.SqlClient;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    /// <summary>
    /// Base of the readers of a mandant that the accounting program keeps in its SQL database.
    /// The connection string and the database come from the mandant folder's file, or are handed in.
    /// </summary>
    public abstract class InfoniqaSqlBase
    {
        /// <summary>
        /// The file in the mandant folder that names the mandant's database, in the lines
        /// "ConnectionString=..." and "Database=...". A mandant without it is read through COM.
        /// </summary>
        public const string MandantSqlFileName = "MandantSql.ini";

        /// <summary>
        /// "Provider=MariaDB" in the connection string opens the database through MySqlConnector;
        /// without it the connection goes to SQL Server.
        /// </summary>
        private const string ProviderKey = "Provider";
        private const string MariaDbProvider = "MariaDB";

        protected InfoniqaSqlBase(string mandantPath)
        {
            var loginData = GetConnectionStringAndServerFromMandantFile(mandantPath);
            ConnectionString = loginData.Key;
            DbName = loginData.Value;
        }

        protected InfoniqaSqlBase(string connectionString, string db)
        {
            ConnectionString = connectionString;
            DbName = db;
        }

        protected string ConnectionString { get; }

        protected string DbName { get; }

        protected string FibuVendorText
        {
            get
            {
                return "Fibu Buchung";
            }
        }

        /// <summary>
        /// Key is the connection string, Value the database. Both are null when the mandant folder
        /// has no such file.
        /// </summary>
        public static KeyValuePair<string, string> GetConnectionStringAndServerFromMandantFile(string mandantPath)
        {
            string connectionString = null;
            string db = null;
            var file = string.IsNullOrEmpty(mandantPath) ? null : Path.Combine(mandantPath, MandantSqlFileName);
            if (file != null && File.Exists(file))
            {
                foreach (var line in File.ReadAllLines(file))
                {
                    var parts = line.Split('=', 2);
                    if (parts.Length != 2) continue;
                    if (parts[0].Trim().Equals("ConnectionString", StringComparison.OrdinalIgnoreCase)) connectionString = parts[1].Trim();
                    if (parts[0].Trim().Equals("Database", StringComparison.OrdinalIgnoreCase)) db = parts[1].Trim();
                }
            }
            return new KeyValuePair<string, string>(connectionString, db);
        }

        /// <summary>
        /// The one place that opens a connection to the mandant's database.
        /// </summary>
        protected async Task<InfoniqaDbConnection> GetConnectionAsync()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            var isMariaDb = builder.TryGetValue(ProviderKey, out var provider) && MariaDbProvider.Equals(provider as string, StringComparison.OrdinalIgnoreCase);
            builder.Remove(ProviderKey);

            DbConnection db = isMariaDb ? new MySqlConnection(builder.ConnectionString) : new SqlConnection(builder.ConnectionString);
            try
            {
                await db.OpenAsync().ConfigureAwait(false);
                if (!string.IsNullOrEmpty(DbName))
                {
                    await db.ChangeDatabaseAsync(DbName).ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                db.Dispose();
                throw;
            }
            return new InfoniqaDbConnection(db);
        }

        /// <summary>
        /// As with the COM reader, an account without a currency is in CHF.
        /// </summary>
        protected string GetCurrency(string dbCurrency)
        {
            return string.IsNullOrWhiteSpace(dbCurrency) ? "CHF" : dbCurrency;
        }
    }
}
