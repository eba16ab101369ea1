/*
 * Creates and drops the audit schema on a SQL Server connection supplied by the caller. Clear
 * drops the three tables if they exist. Create builds the tables and records the database id and
 * required version in DBDETAILS. It then tries to switch on read-committed snapshot isolation.
 * Each schema script runs in its own transaction, which is disposed without a commit if a
 * statement throws.
 */
using System;
using System.Data;
using Dapper;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.SqlClient
{    
    public class SqlClientDatabaseInitalizer : IDatabaseInitializer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The caller owns this connection and must open it before calling Clear or Create, because
        /// both begin a transaction on it.
        /// </summary>
        private readonly IDbConnection _connection;

        public SqlClientDatabaseInitalizer(IDbConnection connection)
        {
            _connection = connection;
        }

        public void Upgrade()
        {
        }

        public void Clear()
        {
            // IF EXISTS lets Clear run on an empty database without failing.
            const string sql = @"DROP TABLE IF EXISTS AUDITLOG;DROP TABLE IF EXISTS DBDETAILS;DROP TABLE IF EXISTS DBSYNCINFO;";

            using (var transaction = _connection.BeginTransaction(IsolationLevel.Unspecified))
            {
                _connection.Execute(sql, null, transaction);
                transaction.Commit();
            }
        }

        public void Create()
        {
            const string sql = @"
        CREATE TABLE DBDETAILS (
				DbId VARCHAR(100) PRIMARY KEY NOT NULL,
				DbVersion INTEGER NOT NULL
		);

        CREATE TABLE AUDITLOG (
			Id BIGINT IDENTITY PRIMARY KEY NOT NULL,
			RefId BIGINT,
			Time FLOAT,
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
			Date1 FLOAT,
			Date2 FLOAT,
			Date3 FLOAT,
			ServerId INTEGER,
			ConnectionId INTEGER,
			ConnectionType INTEGER,
			RemoteAddress TEXT,
			Result INTEGER
		);
        CREATE INDEX IX_AUDITLOG_Time ON AUDITLOG(Time);

        CREATE TABLE DBSYNCINFO (
			SystemId VARCHAR(100),
			RefId INTEGER,
			Time FLOAT,
		);
";
            using (var transaction = _connection.BeginTransaction(IsolationLevel.Unspecified))
            {
                _connection.Execute(sql, null, transaction);
                // The version row is written in the same transaction as the tables, so the schema
                // and its recorded version commit together or not at all.
                _connection.Execute("INSERT INTO DBDETAILS (DbId, DbVersion) VALUES (@DbId, @DbVersion);", new DbDetails { DbId = DbFactory.DbId, DbVersion = DbFactory.RequiredVersion }, transaction);
                transaction.Commit();
            }

            // Best effort to set READ_COMMITTED_SNAPSHOT to avoid blocking in case of concurrent/async queries
            try
            {
                // This step runs after the commit. The query returns 0 when snapshot reads are
                // off, and only in that case is the ALTER issued.
                if (_connection.QuerySingle<int>("SELECT is_read_committed_snapshot_on FROM sys.databases WHERE name = @Database;", new { Database = _connection.Database }) == 0)
                {
                    // Any "]" in the database name is doubled so the bracketed identifier stays
                    // intact. WITH ROLLBACK IMMEDIATE rolls back other sessions' open transactions
                    // so the ALTER is not left waiting.
                    _connection.Execute("ALTER DATABASE [" + _connection.Database.Replace("]", "]]") + "] SET READ_COMMITTED_SNAPSHOT ON WITH ROLLBACK IMMEDIATE;");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so Create still completes with the tables in
                // place when the isolation setting cannot be changed.
                Logger.Error(ex);
            }
        }
    }
}
