/*
 * Supplies the PostgreSQL parts that the shared data layer asks for: connections built from the
 * stored connection string, the audit repository, the schema initializer and an initialized audit
 * inserter.
 */
using System.Data.Common;
using Npgsql;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.Postgres
{
	public class NpgsqlDbFactory : DbFactory
	{
		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly string _connectionString;

		public static DatabaseOptions DatabaseOptions { get; } = new DatabaseOptions
		{
			ParameterNameFunc = x => $"@p{x}",
			TableNameFunc = x => x.TableName,
			ColumnNameFunc = x => x.ColumnName,
			MaxParameters = 32767,
			MaxRows = 32767
		};

		public NpgsqlDbFactory(string connectionString)
		{
			_connectionString = connectionString;
		}

		public override IInserter<ExternalAuditRecord> GetAuditInserter()
		{
			var auditInserter = new ExternalAuditRecordNpgsqlInserter();
			// Each call builds a new inserter and initializes it before returning it.
			auditInserter.Initialize();
			return auditInserter;
		}

		public override IAuditRepository GetRepository()
		{
			return new NpgsqlAuditRepository();
		}

		public override string Name
		{
			get { return "Npgsql"; }
		}

		public override DbConnection GetDbConnection()
		{
			// Each call returns a new connection that has not been opened, so the caller must open
			// it and dispose of it.
			return new NpgsqlConnection(_connectionString);
		}

		protected override IDatabaseInitializer GetDatabaseInitializer(DbConnection connection)
		{
			return new NpgsqlDatabaseInitalizer(connection);
		}
	}
}
