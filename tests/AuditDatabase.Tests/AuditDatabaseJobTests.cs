/*
 * Exercises each public job of the audit database against SQLite, MySQL and PostgreSQL, using the
 * Databases base class to hand out connected databases, build configurations and read the stored
 * RefId column directly. Connect resets the schema and waits for the "connected" event, so each
 * test starts on an empty table. Events from every database land in one shared queue and are read
 * in the order they were raised. TestConfiguration goes through a serialized request and response,
 * so its checks look at result codes, messages and log text. Cleanup runs in the background, so
 * its effect is polled with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VMSManagedDatabases;
using VMSManagedDatabases.Serialization;
using Xunit;
using Order = VMSManagedDatabases.AuditRecordFilter.Order;

namespace AuditDatabase.Tests
{
    /// <summary>
    /// One test per job of IAuditDatabase, on each database.
    /// </summary>
    public class AuditDatabaseJobTests : Databases
    {
        [Theory, InlineData("Sqlite"), InlineData("MySql"), InlineData("PostgreSql")]
        public void TestConfiguration_RunsEachRequest_AndAnswersFailuresWithoutThrowing(string db)
        {
            // NewDatabase rather than Connect: TestConfiguration needs no prior SetConfiguration,
            // because each request carries its own configuration.
            var database = NewDatabase();
            var guid = Guid.NewGuid();

            // ResetSchema runs first so the later requests find a valid schema; the guid passed in
            // must come back unchanged in the response.
            var reset = Request(database, Config(db), AuditCommanRequestType.ResetSchema, guid);
            Assert.Equal(0, reset.Result);
            Assert.Equal(guid, reset.RequestGuid);
            Assert.Contains("ResetSchema - Completed", reset.Log);
            // Data is keyed by type name; serializing the entry and searching the text avoids
            // depending on the type the value deserializes to.
            Assert.Contains("\"IsValid\":true", Serializer.Serialize(reset.Data[nameof(DatabaseInfo)]));

            var test = Request(database, Config(db), AuditCommanRequestType.TestDatabase);
            Assert.Equal(0, test.Result);
            // "GetAuditRecords - Passed" is the last check of a full pass, as the rule tests show.
            Assert.Contains("GetAuditRecords - Passed", test.Log);
            Assert.Contains("Connection - Passed", Request(database, Config(db), AuditCommanRequestType.TestConnection).Log);

            // The schema already exists, so a second CreateSchema fails, and the failure comes
            // back as a nonzero Result with a Message rather than an exception.
            var createAgain = Request(database, Config(db), AuditCommanRequestType.CreateSchema);
            Assert.NotEqual(0, createAgain.Result);
            Assert.NotNull(createAgain.Message);

            var wrong = Config(db);
            // A SQLite file under a missing directory cannot be opened. For the servers every
            // "=audit;" is replaced, which in the default strings is the user name value, because
            // the password comes last and has no trailing semicolon.
            wrong.ConnectionString = db == "Sqlite" ? "Data Source=/nonexistent/audit.db" : wrong.ConnectionString.Replace("=audit;", "=wrong;");
            var failed = Request(database, wrong, AuditCommanRequestType.TestConnection);
            Assert.NotEqual(0, failed.Result);
            Assert.Contains("Connection - Failed: ", failed.Log);
            // The failure message is also written into the log, so the log alone explains the
            // failure.
            Assert.Contains(failed.Message, failed.Log);
        }

        [Theory, InlineData("Sqlite"), InlineData("MySql"), InlineData("PostgreSql")]
        public void SetConfiguration_Connects_AndADisabledConfigurationDisconnects(string db)
        {
            var database = Connect(db);

            // Turning IsEnabled off disconnects; the event text is "disconnected " plus an empty
            // error text, hence the trailing space.
            database.SetConfiguration(Enabled(Config(db), isEnabled: false));

            Assert.Equal("disconnected ", Events.Next());
            // Once disconnected, reading sync info throws rather than returning null.
            Assert.Throws<InvalidOperationException>(() => database.GetLastSyncInfo());
        }

        [Theory, InlineData("Sqlite"), InlineData("MySql"), InlineData("PostgreSql")]
        public void InsertRecords_StoresEveryFieldAndTheSyncInfo(string db)
        {
            var database = Connect(db);
            // The positional arguments give class 2, subclass 3, event 4, user 5, resources 6 and
            // 8. Event 4 is unique, so the Events filter below finds only this record.
            var record = Record(7, Today + 0.5, 2, 3, 4, 5, 6, 8);
            // Every remaining field gets a distinct value, so a column lost or swapped on the
            // round trip shows up in the serialized comparison.
            record.Severity = 9; record.ResourceTitle1 = "r1"; record.ResourceTitle2 = "r2"; record.Text2 = "t2"; record.Text3 = "t3";
            record.Number1 = 11; record.Number2 = 12; record.Number3 = 13; record.Date1 = 1.5; record.Date2 = 2.5; record.Date3 = 3.5;
            record.ServerId = 14; record.ConnectionId = 15; record.ConnectionType = 16; record.RemoteAddress = "127.0.0.1"; record.Result = 17;

            database.InsertRecords(new List<AuditRecord> { Record(6, Today + 0.6), record });

            // AuditRecord.Id is stored as RefId, and the table's own Id gives the stored order.
            // Here 7, which has the earlier Time, comes before 6 although it was listed second.
            Assert.Equal(new long[] { 7, 6 }, StoredRefIds(db));
            var stored = database.GetRecords(new AuditRecordFilter { Events = { 4 } }, out _).Single();
            // Serialized text compares all fields at once, including Id, which must come back as
            // the RefId 7.
            Assert.Equal(Serializer.Serialize(record), Serializer.Serialize(stored));
            Assert.Equal(7, database.GetLastSyncInfo().RefId);
        }

        [Theory, InlineData("Sqlite"), InlineData("MySql"), InlineData("PostgreSql")]
        public void GetLastSyncInfo_ReturnsTheLastBatchsHighestIdAndNewestTime(string db)
        {
            var database = Connect(db);
            // A fresh schema has no sync info: the result is null, not an exception as on a
            // disconnected database.
            Assert.Null(database.GetLastSyncInfo());

            database.InsertRecords(new List<AuditRecord> { Record(1, Today + 0.1), Record(2, Today + 0.3) });
            // In this batch the highest id (4) and the newest time (0.4) belong to different
            // records, so each maximum is taken separately. Ids from the earlier batch do not
            // count.
            database.InsertRecords(new List<AuditRecord> { Record(4, Today + 0.2), Record(3, Today + 0.4) });
            // An empty batch leaves the previous batch's sync info in place.
            database.InsertRecords(new List<AuditRecord>());

            var syncInfo = database.GetLastSyncInfo();
            Assert.Equal(4, syncInfo.RefId);
            Assert.Equal(Today + 0.4, syncInfo.Time);
        }

        [Theory, InlineData("Sqlite"), InlineData("MySql"), InlineData("PostgreSql")]
        public void GetRecords_HonoursEachFilterField_TheOrderAndTheLimit(string db)
        {
            var database = Connect(db);
            // Each record differs in the fields the filters test. User 10, ResourceId1 10 and
            // ResourceId2 10 sit on records 1, 2 and 3.
            database.InsertRecords(new List<AuditRecord>
            {
                Record(1, Today + 0.1, cls: 1, subclass: 1, ev: 1, user: 10),
                Record(2, Today + 0.2, cls: 1, subclass: 2, ev: 2, resource1: 10),
                Record(3, Today + 0.3, cls: 2, subclass: 2, ev: 3, resource2: 10),
                Record(4, Today + 0.4, cls: 2, subclass: 3, ev: 3, user: 20),
            });
            long[] Ids(AuditRecordFilter filter) => database.GetRecords(filter, out _).Select(x => x.Id).ToArray();

            // An empty filter returns everything in ascending Time.
            Assert.Equal(new long[] { 1, 2, 3, 4 }, Ids(new AuditRecordFilter()));
            // Since is inclusive and Till exclusive: 0.2 and 0.3 match, 0.4 does not.
            Assert.Equal(new long[] { 2, 3 }, Ids(new AuditRecordFilter { Since = Today + 0.2, Till = Today + 0.4 }));
            Assert.Equal(new long[] { 3, 4 }, Ids(new AuditRecordFilter { Classes = { 2 } }));
            Assert.Equal(new long[] { 2, 3 }, Ids(new AuditRecordFilter { Subclasses = { 2 } }));
            // Several values in one field match any of them.
            Assert.Equal(new long[] { 1, 3, 4 }, Ids(new AuditRecordFilter { Events = { 1, 3 } }));
            // Resources matches UserId, ResourceId1 or ResourceId2; record 4, with user 20, is
            // left out.
            Assert.Equal(new long[] { 1, 2, 3 }, Ids(new AuditRecordFilter { Resources = { 10 } }));
            Assert.Equal(new long[] { 4, 3, 2, 1 }, Ids(new AuditRecordFilter { Orders = { Order.TimeDesc } }));

            // With 4 matches and Limit 3, the first three in TimeDesc order come back and exceeded
            // is set.
            var limited = database.GetRecords(new AuditRecordFilter { Orders = { Order.TimeDesc }, Limit = 3 }, out var exceeded);
            Assert.Equal(new long[] { 4, 3, 2 }, limited.Select(x => x.Id));
            Assert.True(exceeded);
            // A limit equal to the match count returns all four and leaves exceeded false, so
            // exceeded means rows were left out.
            Assert.Equal(4, database.GetRecords(new AuditRecordFilter { Limit = 4 }, out exceeded).Count);
            Assert.False(exceeded);
        }

        [Theory, InlineData("Sqlite"), InlineData("MySql"), InlineData("PostgreSql")]
        public void Cleanup_ByDaysRunsAfterInserts_AndByCountOnConnect(string db)
        {
            // With maxDays 30 and day-aligned times, records 40 and 31 days old are outside the
            // window, while those 29 days old and from today stay.
            var database = Connect(db, maxDays: 30);
            database.InsertRecords(new List<AuditRecord> { Record(1, Today - 40), Record(2, Today - 31), Record(3, Today - 29), Record(4, Today) });
            // Cleanup by days runs in the background after the insert, so the table is polled
            // until two rows remain or 20 seconds pass.
            Assert.Equal(new long[] { 3, 4 }, WaitFor(() => StoredRefIds(db), x => x.Count == 2));

            database.Terminate();
            Assert.Equal("disconnected ", Events.Next());
            // reset false keeps the two rows; cleanup by count runs on connect, and maxRecords 1
            // keeps only the newest, id 4.
            Connect(db, maxRecords: 1, reset: false);
            Assert.Equal(new long[] { 4 }, WaitFor(() => StoredRefIds(db), x => x.Count == 1));
        }

        [Fact]
        public void Terminate_DisconnectsAndStops()
        {
            var database = Connect("Sqlite");

            database.Terminate();

            Assert.Equal("disconnected ", Events.Next());
            // After Terminate, InsertRecords fails with InvalidOperationException while
            // SetConfiguration fails with ObjectDisposedException, so a terminated database cannot
            // be reconfigured.
            Assert.Throws<InvalidOperationException>(() => database.InsertRecords(new List<AuditRecord>()));
            Assert.Throws<ObjectDisposedException>(() => database.SetConfiguration(Enabled(Config("Sqlite"))));
        }

        /// <summary>
        /// Reads once before looping, then returns the last value read even after 20 seconds, so
        /// the caller's assertion shows what was actually stored.
        /// </summary>
        private static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            var sw = Stopwatch.StartNew();
            var value = read();
            while (!done(value) && sw.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(100);
                value = read();
            }

            return value;
        }
    }
}
