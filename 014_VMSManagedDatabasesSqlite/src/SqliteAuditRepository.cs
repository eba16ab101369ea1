/*
 * Adapts the shared audit repository to SQLite by building the select statement and its LIMIT
 * clause. The query and sync-info methods are exposed through explicit IAuditRepository
 * implementations that simply forward to the inherited base members.
 */
using System.Collections.Generic;
using System.Data.Common;
using NLog;
using VMSManagedDatabases.Data;

// ReSharper disable once CheckNamespace
namespace VMSManagedDatabases.Sqlite
{
  public class SqliteAuditRepository : AuditRepository, IAuditRepository
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    protected override string GetLimitClause(AuditQueryFilter auditQueryFilter)
    {
      // A limit of zero or less returns null, which string concatenation treats as empty, so no
      // row cap is added.
      if (auditQueryFilter.Limit <= 0) return null;
      return $" LIMIT {auditQueryFilter.Limit}";
    }

    protected override string GetSelectSql(
      string what,
      string @from,
      string @where,
      string orderBy,
      string limit)
    {
      // The parts are joined without separators, so where, orderBy and limit must carry their own
      // leading spaces, as the limit clause does; for example, a limit of 50 ends the statement
      // with " LIMIT 50;".
      return "SELECT " + what + " FROM " + @from + @where + orderBy + limit + ";";
    }

    IList<ExternalAuditRecord> IAuditRepository.GetAuditRecords(AuditQueryFilter auditQueryFilter, DbConnection connection, DbTransaction transaction)
    {
      return GetAuditRecords(auditQueryFilter,connection,transaction);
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
