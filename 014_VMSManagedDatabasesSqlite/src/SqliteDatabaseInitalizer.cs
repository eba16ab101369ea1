/*
 * Creates and clears the SQLite audit schema on a connection supplied by the caller, and treats
 * upgrade as a no-op. Create builds the detail, audit log and sync-info tables plus an index on
 * audit time, then records the factory's database id and required version in DBDETAILS. Clear
 * drops the same three tables. Each method runs inside its own transaction on that connection,
 * which must already be open.
 */
using System.Data.SQLite;
using VMSManagedDatabases.Data;
using Dapper;
using NLog;

namespace VMSManagedDatabases.Sqlite
{
  public class SqliteDatabaseInitalizer : IDatabaseInitializer
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly SQLiteConnection _connection;

    public SqliteDatabaseInitalizer(SQLiteConnection connection)
    {
      _connection = connection;
    }

    /// <summary>
    /// Does nothing, so an existing schema is left as it is whatever its recorded version.
    /// </summary>
    public void Upgrade()
    {
    }

    public void Clear()
    {
      var sql = @"DROP TABLE IF EXISTS AUDITLOG;" +
                "DROP TABLE IF EXISTS DBDETAILS;" +
                "DROP TABLE IF EXISTS DBSYNCINFO;";

      // The three drops commit together in one transaction.
      using (var transaction = _connection.BeginTransaction())
      {
        _connection.Execute(sql, transaction: transaction);
        transaction.Commit();
      }
    }

    public void Create()
    {
        var sql = @"

CREATE TABLE DBDETAILS (
	DbId TEXT PRIMARY KEY,
	DbVersion INTEGER NOT NULL
); 

CREATE TABLE AUDITLOG (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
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
	SystemId TEXT PRIMARY KEY,
	RefId INTEGER,
	Time DOUBLE
);
";
      // The schema and its version row commit together, so a failure leaves neither behind.
      using (var transaction = _connection.BeginTransaction())
      {
        _connection.Execute(sql, transaction: transaction);
        _connection.Execute(
          @"INSERT INTO DBDETAILS (DbId, DbVersion) VALUES (@DbId, @DbVersion);",
          new DbDetails
          {
            DbId = DbFactory.DbId,
            DbVersion = DbFactory.RequiredVersion
          }, transaction: transaction);
        
        transaction.Commit();
      }
    }
  }
}
