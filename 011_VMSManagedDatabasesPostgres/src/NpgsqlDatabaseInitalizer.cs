/*
 * Creates and drops the PostgreSQL schema for the audit store, which is made up of the AUDITLOG,
 * DBDETAILS and DBSYNCINFO tables. Each operation runs its statements in one transaction on the
 * connection given to the constructor.
 */
using System.Data;
using Dapper;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.Postgres
{
	public class NpgsqlDatabaseInitalizer : IDatabaseInitializer
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IDbConnection _connection;

		public NpgsqlDatabaseInitalizer(IDbConnection connection)
		{
			_connection = connection;
		}

		public void Upgrade()
		{
		}

		public void Clear()
		{
			// IF EXISTS lets Clear succeed when some or all of the tables are already gone.
			string sql = @"DROP TABLE IF EXISTS AUDITLOG;DROP TABLE IF EXISTS DBDETAILS;DROP TABLE IF EXISTS DBSYNCINFO;";

			using(IDbTransaction transaction = _connection.BeginTransaction(IsolationLevel.Unspecified))
			{
				_connection.Execute(sql, null, transaction);
				// If the transaction is disposed without this Commit, the drops are rolled back.
				transaction.Commit();
			}
		}

		public void Create()
		{
			// Times and dates are stored as DOUBLE PRECISION rather than timestamp types. The
			// index on AUDITLOG.Time serves queries that filter or sort by time.
			string createTablesSql = @"
CREATE TABLE DBDETAILS (
				DbId TEXT PRIMARY KEY,
				DbVersion INTEGER NOT NULL
		);

CREATE TABLE AUDITLOG (
    Id BIGSERIAL PRIMARY KEY NOT NULL,
	RefId BIGSERIAL,
    Time DOUBLE PRECISION,
	Class INTEGER,
	Subclass INTEGER,
	Event INTEGER,
	Severity INTEGER,
	UserId INTEGER,
	UserName TEXT,
	ResourceId1 INTEGER,
	ResourceTitle1 TEXT,
	ResourceId2 INTEGER,
	ResourceTitle2 TEXT,
	Text1 TEXT,
	Text2 TEXT,
	Text3 TEXT,
	Number1 INTEGER,
	Number2 INTEGER,
	Number3 INTEGER,
	Date1 DOUBLE PRECISION,
	Date2 DOUBLE PRECISION,
	Date3 DOUBLE PRECISION,
	ServerId INTEGER,
	ConnectionId INTEGER,
	ConnectionType INTEGER,
	RemoteAddress TEXT,
	Result INTEGER
);
CREATE INDEX IX_AUDITLOG_Time ON AUDITLOG(Time);

CREATE TABLE DBSYNCINFO (
			SystemId TEXT PRIMARY KEY,
			RefId INTEGER,
			Time DOUBLE PRECISION
		);
";

			using(IDbTransaction transaction = _connection.BeginTransaction(IsolationLevel.Unspecified))
			{
				_connection.Execute(createTablesSql, null, transaction);
				//set the database version
				_connection.Execute("INSERT INTO DBDETAILS (DbId, DbVersion) VALUES (@DbId, @DbVersion);", new DbDetails { DbId = DbFactory.DbId, DbVersion = DbFactory.RequiredVersion }, transaction);
				// Because the table creation and the version row commit together, the version row
				// exists only if every table was created.
				transaction.Commit();
			}
		}
	}
}
