/*
 * Shared base for the audit tests: builds connection strings, configurations, factories and open
 * connections from a database name, and creates AuditDatabase instances that Dispose terminates.
 * Every database raises its events into one Events queue, read in order by the tests. Parallel
 * runs are switched off for the assembly because the tests share the same server databases and
 * tables. xUnit makes a class instance per test, so each test gets its own SQLite file, deleted on
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Dapper;
using VMSManagedDatabases;
using VMSManagedDatabases.Data;
using VMSManagedDatabases.MySql;
using VMSManagedDatabases.Postgres;
using VMSManagedDatabases.Serialization;
using VMSManagedDatabases.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AuditDatabase.Tests
{
    /// <summary>
    /// The three databases of this machine (.ci/run creates them); AUDIT_TEST_SQLITE, AUDIT_TEST_MYSQL and
    /// AUDIT_TEST_POSTGRES override the connection strings. SQLite uses a temporary file.
    /// </summary>
    public abstract class Databases : IDisposable
    {
        private readonly string _sqliteFile = Path.Combine(Path.GetTempPath(), $"audit_test_{Guid.NewGuid():N}.db");
        private readonly List<VMSManagedDatabases.AuditDatabase> _databases = new List<VMSManagedDatabases.AuditDatabase>();
        protected readonly Events Events = new Events();

        public string ConnectionString(string db)
        {
            // Any name other than Sqlite and MySql falls through to PostgreSQL.
            switch (db)
            {
                case "Sqlite": return Environment.GetEnvironmentVariable("AUDIT_TEST_SQLITE") ?? "Data Source=" + _sqliteFile;
                case "MySql": return Environment.GetEnvironmentVariable("AUDIT_TEST_MYSQL") ?? "Server=127.0.0.1;Database=audit_test;Uid=audit;Pwd=audit";
                default: return Environment.GetEnvironmentVariable("AUDIT_TEST_POSTGRES") ?? "Host=127.0.0.1;Database=audit_test;Username=audit;Password=audit";
            }
        }

        /// <summary>
        /// The name is parsed into DatabaseType, so it must match an enum member exactly; zero
        /// limits turn cleanup off.
        /// </summary>
        public AuditConfiguration Config(string db, int maxDays = 0, long maxRecords = 0) => new AuditConfiguration
        {
            DatabaseType = (DatabaseType)Enum.Parse(typeof(DatabaseType), db),
            ConnectionString = ConnectionString(db),
            MaxDaysToKeep = maxDays,
            MaxRecordsToKeep = maxRecords
        };

        /// <summary>
        /// The configuration travels serialized inside ConfigurationData.
        /// </summary>
        public static AuditDatabaseConfiguration Enabled(AuditConfiguration config, bool isEnabled = true) =>
            new AuditDatabaseConfiguration { ConfigurationData = Serializer.Serialize(config), IsEnabled = isEnabled, SystemId = "tests" };

        public DbFactory Factory(string db)
        {
            switch (db)
            {
                case "Sqlite": return new SqliteDbFactory(ConnectionString(db));
                case "MySql": return new MySqlDbFactory(ConnectionString(db));
                default: return new NpgsqlDbFactory(ConnectionString(db));
            }
        }

        public DbConnection Open(string db)
        {
            // The caller owns the returned connection and must dispose it.
            var connection = Factory(db).GetDbConnection();
            connection.Open();
            return connection;
        }

        public VMSManagedDatabases.AuditDatabase NewDatabase()
        {
            // All databases share the one Events queue, and each is recorded so Dispose can
            // terminate it.
            var database = new VMSManagedDatabases.AuditDatabase(Events);
            _databases.Add(database);
            return database;
        }

        public static AuditCommandResponse Request(IAuditDatabase database, AuditConfiguration config, AuditCommanRequestType type, Guid guid = default)
        {
            var request = new AuditCommandRequest { Configuration = config, RequestType = type, RequestGuid = guid };
            // Follows TestConfiguration's string-in, string-out contract by serializing the
            // request and deserializing the reply.
            return Serializer.Deserialize<AuditCommandResponse>(database.TestConfiguration(Serializer.Serialize(request)));
        }

        /// <summary>
        /// A fresh schema (unless reset is false) and a database connected with the given limits.
        /// </summary>
        public VMSManagedDatabases.AuditDatabase Connect(string db, int maxDays = 0, long maxRecords = 0, bool reset = true)
        {
            var database = NewDatabase();
            // The reset comes before SetConfiguration so the database connects to an empty, fresh
            // schema.
            if (reset)
                Reset(db);
            database.SetConfiguration(Enabled(Config(db, maxDays, maxRecords)));
            // Waiting for "connected" lets the test start only after connecting has finished; a
            // disconnect or a timeout fails here.
            Assert.Equal("connected", Events.Next());
            return database;
        }

        public void Reset(string db)
        {
            var factory = Factory(db);
            using (var connection = Open(db))
            {
                // Clear before Create replaces whatever schema an earlier test left behind.
                factory.Clear(connection);
                factory.Create(connection);
            }
        }

        /// <summary>
        /// UserName and Text1 come from the user and id, so the text fields are predictable per
        /// record.
        /// </summary>
        public static AuditRecord Record(long id, double time, int cls = 1, int subclass = 1, int ev = 1, int user = 0, int resource1 = 0, int resource2 = 0) =>
            new AuditRecord { Id = id, Time = time, Class = cls, Subclass = subclass, Event = ev, UserId = user, ResourceId1 = resource1, ResourceId2 = resource2, UserName = "user" + user, Text1 = "text" + id };

        /// <summary>
        /// Midnight UTC as an OLE Automation date, counted in days: Today + 0.5 is noon, and Today
        /// - 40 is forty days earlier.
        /// </summary>
        public static double Today => Math.Floor(DateTime.UtcNow.ToOADate());

        public List<long> StoredRefIds(string db)
        {
            using (var connection = Open(db))
                return connection.Query<long>("SELECT RefId FROM AUDITLOG ORDER BY Id;").AsList();
        }

        public void Dispose()
        {
            foreach (var database in _databases)
                database.Terminate();
            // An IOException while deleting is ignored so it cannot fail the test.
            try { File.Delete(_sqliteFile); } catch (IOException) { }
        }
    }

    public sealed class Events : IDatabaseEventHandler
    {
        /// <summary>
        /// A blocking collection lets events raised on other threads be awaited in order.
        /// </summary>
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();

        public void OnConnected() => _events.Add("connected");

        public void OnDisconnected(int error, string errorText) => _events.Add("disconnected " + errorText);

        /// <summary>
        /// Waits up to 20 seconds and returns "timeout" rather than throwing, so the assertion
        /// reports what was missing.
        /// </summary>
        public string Next() => _events.TryTake(out var e, TimeSpan.FromSeconds(20)) ? e : "timeout";
    }
}
