/*
 * Adapts the shared audit repository to MySQL by giving the SQL dialect details: a trailing LIMIT
 * clause, how a SELECT is assembled, and a chunk size of 1000. Every IAuditRepository member is
 * implemented explicitly and forwards straight to the matching base method, so callers get the
 * base query logic with these MySQL overrides.
 */
using System.Collections.Generic;
using NLog;
using VMSManagedDatabases.Data;
using System.Data.Common;

namespace VMSManagedDatabases.MySql
{


    public class MySqlAuditRepository : AuditRepository, IAuditRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override string GetLimitClause(AuditQueryFilter auditQueryFilter)
        {
            // A null filter or a Limit of zero or less gives null, which adds nothing to the
            // query; for example, a Limit of 50 gives " LIMIT 50".
            return auditQueryFilter?.Limit > 0 ? $" LIMIT {auditQueryFilter.Limit}" : null;
        }

        protected override string GetSelectSql(string what, string from, string where, string orderBy, string limit)
        {
            // The parts are joined with no spaces added, so where, orderBy and limit must bring
            // their own leading space, as the limit clause does; a null part joins as an empty
            // string.
            return "SELECT " + what + " FROM " + from + where + orderBy + limit + ";";
        }

        public override int GetChunkSize()
        {
            return 1000;
        }

        IList<ExternalAuditRecord> IAuditRepository.GetAuditRecords(AuditQueryFilter auditQueryFilter,
            DbConnection connection,
            DbTransaction transaction)
        {
            return base.GetAuditRecords(auditQueryFilter, connection, transaction);
        }

        DbSyncInfo IAuditRepository.GetDbSyncInfo(string systemId, DbConnection connection,
            DbTransaction transaction)
        {
            return base.GetDbSyncInfo(systemId, connection, transaction);
        }

        void IAuditRepository.UpdateDbSyncInfo(DbSyncInfo dbSyncInfo, DbConnection connection,
            DbTransaction transaction)
        {
            base.UpdateDbSyncInfo(dbSyncInfo, connection, transaction);
        }

        IList<DbDetails> IAuditRepository.GetDbDetails(DbConnection connection, DbTransaction transaction)
        {
            return base.GetDbDetails(connection, transaction);
        }
    }
}
