/*
 * Builds the MySQL objects the database layer needs. It holds the connection string and hands out
 * new connections, a schema initializer, an audit repository, and audit inserters that are already
 * initialized. It also owns the static DatabaseOptions that the inserter reuses.
 */
using System.Data.Common;
using MySql.Data.MySqlClient;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.MySql
{
    public class MySqlDbFactory : DbFactory
    {
        public static DatabaseOptions DatabaseOptions { get; } = new DatabaseOptions
        {
            ParameterNameFunc = x => $"@p{x}",
            TableNameFunc = x => x.TableName,
            ColumnNameFunc = x => x.ColumnName,
            MaxParameters = 65535,
            MaxRows = 65535
        };

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _connectionString;

        public MySqlDbFactory(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string Name => "MySql";
        public override IInserter<ExternalAuditRecord> GetAuditInserter()
        {
            var inserter = new ExternalAuditRecordMySqlInserter();
            // Initialize is called here, so callers get an inserter that is ready to use.
            inserter.Initialize();
            return inserter;
        }
        public override IAuditRepository GetRepository()
        {
            return new MySqlAuditRepository();
        }
        public override DbConnection GetDbConnection()
        {
            return new MySqlConnection(_connectionString);
        }
        protected override IDatabaseInitializer GetDatabaseInitializer(DbConnection connection)
        {
            return new MySqlDatabaseInitalizer(connection);
        }
    }
}
