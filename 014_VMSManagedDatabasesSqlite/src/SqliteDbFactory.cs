/*
 * Produces the SQLite pieces of the audit database layer: connections built from the stored
 * connection string, the audit repository, an initialized record inserter and the schema
 * initializer. The static options control how the inserter names parameters, tables and columns.
 */
using System.Data.Common;
using System.Data.SQLite;
using NLog;
using VMSManagedDatabases.Data;

// ReSharper disable once CheckNamespace
namespace VMSManagedDatabases.Sqlite
{
  public class SqliteDbFactory : DbFactory
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly string _connectionString;

    public SqliteDbFactory(string connectionString)
    {
      _connectionString = connectionString;
    }

    public static DatabaseOptions DatabaseOptions { get; } = new DatabaseOptions
    {
      ParameterNameFunc = x => $"@p{x}",
      TableNameFunc = x => x.TableName,
      ColumnNameFunc = x => x.ColumnName,
      MaxParameters = 99,
      MaxRows = 1
    };
    
    public override IInserter<ExternalAuditRecord> GetAuditInserter()
    {
      var externalAuditRecordInserter = new ExternalAuditRecordSqliteInserter();
      // The inserter is initialized here, so callers receive it ready to use.
      externalAuditRecordInserter.Initialize();
      return externalAuditRecordInserter;
    }

    public override IAuditRepository GetRepository()
    {
      return new SqliteAuditRepository();
    }

    public override string Name => "Sqlite";

    public override DbConnection GetDbConnection()
    {
      return new SQLiteConnection(_connectionString);
    }

    protected override IDatabaseInitializer GetDatabaseInitializer(DbConnection connection)
    {
      // The cast requires a SQLiteConnection such as one from GetDbConnection; any other
      // DbConnection type throws InvalidCastException.
      return new SqliteDatabaseInitalizer((SQLiteConnection)connection);
    }
  }
}
