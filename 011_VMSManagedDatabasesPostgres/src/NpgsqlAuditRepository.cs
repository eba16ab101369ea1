/*
 * Adapts the shared audit repository to PostgreSQL by supplying the LIMIT clause and the SELECT
 * statement layout, and exposes the inherited audit, sync-info and details methods through
 * explicit IAuditRepository members.
 */
using System.Collections.Generic;
using NLog;
using VMSManagedDatabases.Data;
using System.Data.Common;

namespace VMSManagedDatabases.Postgres
{
	public class NpgsqlAuditRepository : AuditRepository, IAuditRepository
	{
		protected override string GetLimitClause(AuditQueryFilter auditQueryFilter)
		{
			// A limit of zero or less returns null, which adds no clause, so every matching row
			// comes back; a limit of 50 gives " LIMIT 50".
			if(auditQueryFilter.Limit <= 0)
			{
				return null;
			}

			return $" LIMIT {auditQueryFilter.Limit}";
		}

		protected override string GetSelectSql(string what, string from, string where, string orderBy, string limit)
		{
			// The parts are joined with no separators, so where, orderBy and limit must bring
			// their own leading spaces; a null part interpolates as empty.
			return $"SELECT {what} FROM {from}{where}{orderBy}{limit};";
		}

		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Each explicit interface member forwards its arguments unchanged to the inherited method
		/// of the same name.
		/// </summary>
		IList<ExternalAuditRecord> IAuditRepository.GetAuditRecords(AuditQueryFilter auditQueryFilter, DbConnection connection, DbTransaction transaction)
		{
			return GetAuditRecords(auditQueryFilter, connection, transaction);
		}

		DbSyncInfo IAuditRepository.GetDbSyncInfo(string systemId, DbConnection connection, DbTransaction transaction)
		{
			return GetDbSyncInfo(systemId, connection, transaction);
		}

		void IAuditRepository.UpdateDbSyncInfo(DbSyncInfo dbSyncInfo, DbConnection connection, DbTransaction transaction)
		{
			UpdateDbSyncInfo(dbSyncInfo, connection, transaction);
		}

		IList<DbDetails> IAuditRepository.GetDbDetails(DbConnection connection, DbTransaction transaction)
		{
			return GetDbDetails(connection, transaction);
		}
	}
}
