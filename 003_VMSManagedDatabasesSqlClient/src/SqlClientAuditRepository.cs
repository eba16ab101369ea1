/*
 * Adapts the shared AuditRepository query building to SQL Server syntax. Its explicit
 * IAuditRepository members forward each call unchanged to the matching base method.
 */
using System.Collections.Generic;
using System.Data.Common;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.SqlClient
{
    public class SqlClientAuditRepository : AuditRepository, IAuditRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override string GetLimitClause(AuditQueryFilter auditQueryFilter)
        {
            // A zero or negative limit returns null, so no row cap goes into the query; for
            // example, Limit 50 gives " TOP(50)".
            if (auditQueryFilter.Limit <= 0)
            {
                return null;
            }
            return $" TOP({auditQueryFilter.Limit})";
        }

        protected override string GetSelectSql(string what, string from, string where, string orderBy, string limit)
        {
            // The limit fragment carries its own leading space, giving "SELECT TOP(50) cols". The
            // where and orderBy fragments are appended straight after the table name, so each must
            // be null or empty or start with a space.
            return $"SELECT{limit} {what} FROM {@from}{where}{orderBy};";
        }

        /// <summary>
        /// Callers that hold an IAuditRepository reference reach the base implementations through
        /// these explicit members.
        /// </summary>
        IList<ExternalAuditRecord> IAuditRepository.GetAuditRecords(AuditQueryFilter auditQueryFilter, DbConnection connection, DbTransaction transaction)
        {
            return base.GetAuditRecords(auditQueryFilter, connection, transaction);
        }

        DbSyncInfo IAuditRepository.GetDbSyncInfo(string systemId, DbConnection connection, DbTransaction transaction)
        {
            return base.GetDbSyncInfo(systemId, connection, transaction);
        }

        void IAuditRepository.UpdateDbSyncInfo(DbSyncInfo dbSyncInfo, DbConnection connection, DbTransaction transaction)
        {
            base.UpdateDbSyncInfo(dbSyncInfo, connection, transaction);
        }

        IList<DbDetails> IAuditRepository.GetDbDetails(DbConnection connection, DbTransaction transaction)
        {
            return base.GetDbDetails(connection, transaction);
        }
    }
}
