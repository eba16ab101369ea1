/*
 * Checks the rules beneath the audit jobs by calling repository, factory and inserter members
 * directly on open connections instead of going through AuditDatabase. The SQL builders are
 * non-public, so they are reached by reflection and compared as exact text for each dialect.
 * Cleanup runs on a subclass with tiny chunk settings. Initialize and Test run after DBDETAILS is
 * edited by hand to force each failure. StoredRefIds reads the outcome back on a separate
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Dapper;
using VMSManagedDatabases;
using VMSManagedDatabases.Data;
using VMSManagedDatabases.MySql;
using VMSManagedDatabases.Postgres;
using VMSManagedDatabases.Serialization;
using VMSManagedDatabases.SqlClient;
using VMSManagedDatabases.Sqlite;
using Xunit;

namespace AuditDatabase.Tests
{
    /// <summary>
    /// The rules the jobs rest on: query text, chunked cleanup, Initialize's checks, Test's log and
    /// the inserter's ladder of command sizes.
    /// </summary>
    public class AuditRuleTests : Databases
    {
        /// <summary>
        /// Since and Till become parameters, list values are written inline, and Resources is one
        /// OR group across the three id columns.
        /// </summary>
        private const string Where = " WHERE (Time>=@Since AND Time<@Till AND Class IN (1,2) AND Subclass IN (3) AND Event IN (4)"
            + " AND (UserId IN (5,6) OR ResourceId1 IN (5,6) OR ResourceId2 IN (5,6)))";

        [Theory]
        [InlineData(typeof(SqliteAuditRepository), "SELECT * FROM AUDITLOG" + Where + " ORDER BY Time DESC LIMIT 10;")]
        [InlineData(typeof(MySqlAuditRepository), "SELECT * FROM AUDITLOG" + Where + " ORDER BY Time DESC LIMIT 10;")]
        [InlineData(typeof(NpgsqlAuditRepository), "SELECT * FROM AUDITLOG" + Where + " ORDER BY Time DESC LIMIT 10;")]
        [InlineData(typeof(SqlClientAuditRepository), "SELECT TOP(10) * FROM AUDITLOG" + Where + " ORDER BY Time DESC;")]
        public void SelectSql_JoinsEveryFilterField_TheFirstOrderAndTheLimit_AndLeavesOutWhatIsUnset(Type repositoryType, string expected)
        {
            // A parameterless instance is enough, because these members only build text.
            var repository = Activator.CreateInstance(repositoryType);
            // Builds each clause from the same filter and joins them the way the repository's
            // select does.
            string Sql(AuditQueryFilter f) => (string)Call(repository, "GetSelectSql", "*", "AUDITLOG",
                Call(repository, "GetWhereClause", f), Call(repository, "GetOrderByClause", f), Call(repository, "GetLimitClause", f));

            var filter = new AuditQueryFilter
            {
                Since = 1, Till = 2, Classes = { 1, 2 }, Subclasses = { 3 }, Events = { 4 }, Resources = { 5, 6 },
                Orders = new List<AuditRecordFilter.Order> { AuditRecordFilter.Order.TimeDesc, AuditRecordFilter.Order.TimeAsc }, Limit = 10
            };

            Assert.Equal(expected, Sql(filter));
            // An unset filter adds no WHERE and no LIMIT but still orders by ascending Time.
            Assert.Equal("SELECT * FROM AUDITLOG ORDER BY Time;", Sql(new AuditQueryFilter()));
        }

        /// <summary>
        /// Chunks of 3 ids and 2 chunks per pass force the 20-row table through several chunks and
        /// passes.
        /// </summary>
        private sealed class SmallChunks : SqliteAuditRepository
        {
            public override int GetChunkSize() => 3;
            public override int GetChunkCount() => 2;
        }

        [Fact]
        public void Cleanup_DeletesOldRecordsFirstThenAllButTheNewestIds_AcrossChunksAndPasses()
        {
            var factory = Factory("Sqlite");
            using (var connection = Open("Sqlite"))
            {
                factory.Create(connection);
                // Ids 1..20; the odd ones are 40 days old.
                factory.GetAuditInserter().Insert(Enumerable.Range(1, 20).Select(i => new ExternalAuditRecord { RefId = i, Time = Today - (i % 2 == 1 ? 40 : 0) }), connection);
                var repository = new SmallChunks();

                // With both limits zero, cleanup is off and deletes nothing.
                Assert.Equal(0, repository.Cleanup(0, 0, connection));
                // The 10 old ones, then the 8 left below id 20 - 4 + 1 = 17: the gaps leave fewer than 4.
                Assert.Equal(18, repository.Cleanup(30, 4, connection));
                // Only 18 and 20 survive: the count limit keeps an id range below the highest id,
                // not a number of rows.
                Assert.Equal(new long[] { 18, 20 }, StoredRefIds("Sqlite"));
            }
        }

        [Fact]
        public void Initialize_RefusesAForeignDatabaseIdAndANewerVersion_AndSetConfigurationReportsIt()
        {
            var factory = Factory("Sqlite");
            using (var connection = Open("Sqlite"))
            {
                factory.Create(connection);
                // A freshly created schema initializes without error; the failures below come only
                // from the edits.
                factory.Initialize(connection);

                connection.Execute("UPDATE DBDETAILS SET DbVersion=2;");
                // DbVersion 2 is above the version 1 this code expects.
                Assert.Equal("Database Version is newer than required.", Assert.Throws<InvalidOperationException>(() => factory.Initialize(connection)).Message);

                connection.Execute("UPDATE DBDETAILS SET DbId='other';");
                // The version is still 2, yet the id mismatch is reported, so the id is checked
                // before the version.
                Assert.Equal("Database Id mismatch.", Assert.Throws<InvalidOperationException>(() => factory.Initialize(connection)).Message);
            }

            // Through AuditDatabase the same failure arrives as a disconnect event carrying the
            // exception message instead of being thrown.
            NewDatabase().SetConfiguration(Enabled(Config("Sqlite")));
            Assert.Equal("disconnected Database Id mismatch.", Events.Next());
        }

        [Fact]
        public void Test_LogsHowFarTheChecksGot_AndLeavesNoData()
        {
            var factory = Factory("Sqlite");
            using (var connection = Open("Sqlite"))
            {
                (DatabaseInfo Info, string Log) Test(string sql = null)
                {
                    // Each call can edit the database first, then runs Test with its log lines
                    // joined by "|".
                    if (sql != null)
                        connection.Execute(sql);
                    var log = new List<string>();
                    return (factory.Test(connection, log.Add), string.Join("|", log));
                }

                var empty = Test();
                // Before Create there are no tables: creating is possible, resetting is not.
                Assert.True(empty.Info.IsEmpty && empty.Info.CanCreate && !empty.Info.CanReset && !empty.Info.IsValid);
                Assert.StartsWith("GetDbDetails - Failed|", empty.Log);

                factory.Create(connection);
                var valid = Test();
                Assert.True(valid.Info.IsValid && valid.Info.CanReset && !valid.Info.CanCreate);
                // A full pass logs all four checks in this order.
                Assert.Equal("GetDbDetails - Passed|GetDbSyncInfo - Passed|InsertAudit - Passed|GetAuditRecords - Passed", valid.Log);
                // The rows Test writes while checking are gone afterwards.
                Assert.Empty(StoredRefIds("Sqlite"));

                var newer = Test("UPDATE DBDETAILS SET DbVersion=2;");
                // A version mismatch stops the checks after DbDetails; Info still reports version
                // 2 and allows a reset.
                Assert.Equal("DbDetails - Failed: returned 2, expected 1", newer.Log);
                Assert.True(newer.Info.CanReset && !newer.Info.IsValid && newer.Info.Version == 2);

                Assert.Equal("GetDbDetails - Failed: wrong database Id", Test("UPDATE DBDETAILS SET DbId='other';").Log);
                Assert.Equal("GetDbDetails - Failed: no records returned", Test("DELETE FROM DBDETAILS;").Log);

                // DBDETAILS was emptied above, so a valid row goes back before AUDITLOG is
                // dropped; both audit checks are then logged as failed, so a failed insert does
                // not stop the read check.
                var noAuditLog = Test($"INSERT INTO DBDETAILS VALUES ('{DbFactory.DbId}', 1); DROP TABLE AUDITLOG;");
                Assert.False(noAuditLog.Info.IsValid);
                Assert.Contains("InsertAudit - Failed: ", noAuditLog.Log);
                Assert.Contains("GetAuditRecords - Failed: ", noAuditLog.Log);
            }
        }

        [Theory, InlineData("Sqlite"), InlineData("MySql"), InlineData("PostgreSql")]
        public void Inserter_StoresEachRowOnce_InOrder_AcrossItsLadderOfCommandSizes(string db)
        {
            // The ladder is only exercised on an empty table, which Reset ensures.
            Reset(db);
            var factory = Factory(db);
            using (var connection = Open(db))
            {
                // MySql and PostgreSql run 460 as 315 + 78 + 39 + 19 + 9 (and the smaller steps of the ladder);
                // SQLite's options allow one row per command.
                using (var transaction = connection.BeginTransaction())
                {
                    // Insert returns the number of rows written and joins the caller's
                    // transaction, committed afterwards.
                    Assert.Equal(460, factory.GetAuditInserter().Insert(Enumerable.Range(1, 460).Select(i => new ExternalAuditRecord { RefId = i, Time = i }), connection, transaction));
                    transaction.Commit();
                }
            }

            // Each RefId appears once and in order, whatever command sizes were used.
            Assert.Equal(Enumerable.Range(1, 460).Select(i => (long)i), StoredRefIds(db));
        }

        /// <summary>
        /// Finds a non-public instance method by name alone, so the target must not overload it.
        /// </summary>
        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }
}
