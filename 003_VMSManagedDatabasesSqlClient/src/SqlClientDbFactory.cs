/*
 * Supplies SQL Server implementations of the DbFactory parts. Connections are built from the
 * stored connection string, and the factory also provides an audit inserter, a repository, and a
 * schema initializer bound to a given connection.
 */
using System.Data.Common;
using System.Data.SqlClient;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.SqlClient
{
    public class SqlClientDbFactory : DbFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static DatabaseOptions DatabaseOptions { get; } = new DatabaseOptions
        {
            ParameterNameFunc = x => $"@p{x}",
            TableNameFunc = x => x.TableName,
            ColumnNameFunc = x => x.ColumnName,
            MaxParameters = 2100 - 3,
            MaxRows = 1000
        };

        private readonly string _connectionString;

        public SqlClientDbFactory(string connectionString)
        {
            _connectionString = connectionString;
        }
               
        
        public override IInserter<ExternalAuditRecord> GetAuditInserter()
        {
            var insert = new ExternalAuditRecordSqlClientInserter();
            // Initialize runs here, so callers never receive an inserter that has not been
            // initialized.
            insert.Initialize();
            return insert;
        }
        
        public override IAuditRepository GetRepository()
        {
            return new SqlClientAuditRepository();
        }

        public override string Name => "SqlClient";

        public override DbConnection GetDbConnection()
        {
            // Each call returns a new, unopened connection, which the caller must open and
            // dispose.
            return new SqlConnection(_connectionString);
        }

        protected override IDatabaseInitializer GetDatabaseInitializer(DbConnection connection)
        {
            return new SqlClientDatabaseInitalizer(connection);
        }
    }

}
