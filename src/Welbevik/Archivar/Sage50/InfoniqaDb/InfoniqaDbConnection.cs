using Dapper;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Sage50.InfoniqaDb
{
    /// <summary>
    /// An open connection to a mandant's database, closed on Dispose.
    /// </summary>
    public class InfoniqaDbConnection : IDisposable
    {
        /// <summary>
        /// SQL Server takes at most 2,100 parameters in one command.
        /// </summary>
        private const int SQL_SERVER_MAXIMUM_LIST_PARAMETERS = 2000;

        public InfoniqaDbConnection(IDbConnection db)
        {
            Db = db;
        }

        public IDbConnection Db { get; }

        /// <summary>
        /// Runs sql with the ids bound as @docIds, for "IN @docIds" and "NOT IN @docIds". Dapper binds
        /// one parameter per id; a longer list goes to SQL Server as one text parameter that
        /// STRING_SPLIT opens.
        /// </summary>
        public Task<IEnumerable<T>> QueryWithSafeDocIdsParameter<T>(string sql, int[] docIds)
        {
            docIds = docIds ?? new int[0];
            if (Db is SqlConnection && docIds.Length > SQL_SERVER_MAXIMUM_LIST_PARAMETERS)
            {
                return Db.QueryAsync<T>(sql.Replace("@docIds", "(SELECT CAST([value] AS int) FROM STRING_SPLIT(@docIds, ','))"),
                    new { docIds = string.Join(",", docIds) });
            }
            return Db.QueryAsync<T>(sql, new { docIds });
        }

        public void Dispose()
        {
            Db.Dispose();
        }
    }
}
