/*
 * Builds and tears down the MySQL audit schema over a connection passed in by the caller. Clear
 * drops the AUDITLOG, DBDETAILS and DBSYNCINFO tables if they exist. Create makes the same three
 * tables and a Time index on AUDITLOG, then records the database id and required version in
 * DBDETAILS. Each method runs its statements inside its own transaction and commits at the end.
 */
using System.Data;
using Dapper;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.MySql
{
    public class MySqlDatabaseInitalizer : IDatabaseInitializer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IDbConnection _connection;

        public MySqlDatabaseInitalizer(IDbConnection connection)
        {
            _connection = connection;
        }

        public void Upgrade()
        {
            return;
        }

        public void Clear()
        {
            var sql = "DROP TABLE IF EXISTS AUDITLOG;" +
                      "DROP TABLE IF EXISTS DBDETAILS;" +
                      "DROP TABLE IF EXISTS DBSYNCINFO;";
            // BeginTransaction needs the connection to be open already, so the caller must open it
            // before calling Clear.
            using (var t = _connection.BeginTransaction())
            {
                _connection.Execute(sql, transaction: t);
                t.Commit();
            }
        }

        public void Create()
        {
            // The server assigns AUDITLOG.Id through AUTO_INCREMENT. Time and the Date columns are
            // stored as DOUBLE, and the Time index supports lookups and ordering by time.
            var sql = @"
CREATE TABLE DBDETAILS (
				DbId VARCHAR(100) PRIMARY KEY,
				DbVersion INTEGER NOT NULL
		);

CREATE TABLE AUDITLOG(
    Id BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	RefId BIGINT,
    Time DOUBLE,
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
	Date1 DOUBLE,
	Date2 DOUBLE,
	Date3 DOUBLE,
	ServerId INTEGER,
	ConnectionId INTEGER,
	ConnectionType INTEGER,
	RemoteAddress TEXT,
	Result INTEGER
);
CREATE INDEX IX_AUDITLOG_Time ON AUDITLOG(Time);

CREATE TABLE DBSYNCINFO (
			SystemId VARCHAR(100) PRIMARY KEY,
			RefId INTEGER,
			Time DOUBLE
		);
";
            using (var t = _connection.BeginTransaction())
            {
                _connection.Execute(sql, transaction: t);
                // Dapper fills @DbId and @DbVersion from the DbDetails properties of the same
                // names. This writes exactly one row, with the id and version taken from
                // DbFactory.
                _connection.Execute(@"INSERT INTO DBDETAILS (DbId, DbVersion) VALUES (@DbId, @DbVersion);",
                    new
                        DbDetails()
                    {
                        DbId = DbFactory.DbId,
                        DbVersion = DbFactory.RequiredVersion
                    }, t);
                t.Commit();
            }
        }
    }
}
