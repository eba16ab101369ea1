/*
 * Adapts the generic audit-record inserter to SQLite by supplying its provider factory and
 * database options.
 */
using System.Data.Common;
using System.Data.SQLite;
using VMSManagedDatabases.Data;

// ReSharper disable once CheckNamespace
namespace VMSManagedDatabases.Sqlite
{
  public class ExternalAuditRecordSqliteInserter: EntityInserter<ExternalAuditRecord>
  {
    public ExternalAuditRecordSqliteInserter()
    {
      // Uses the factory's static options, so parameter naming and batch limits match
      // SqliteDbFactory.
      DatabaseOptions = SqliteDbFactory.DatabaseOptions;
    }

    protected override DbProviderFactory GetDbProviderFactory()
    {
      return SQLiteFactory.Instance;
    }
  }
}
