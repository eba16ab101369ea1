/*
 * Runs an audit database end to end from the command line. It parses the database type and
 * connection string and takes records and a filter from JSON files or built-in defaults. Schema
 * commands run through TestConfiguration; then it connects with SetConfiguration, inserts, reads
 * back, and terminates in finally on every path. The nested EventHandler passes the connect and
 * disconnect callbacks to the main thread through a ManualResetEvent and keeps any disconnect text
 * in Error. The exit code is 0 on success, 1 when a schema step or the connection fails, and 2 for
 * bad arguments.
 */
namespace VMSManagedDatabases.Example
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Serialization;

    /// <summary>
    /// Usage: AuditDatabaseExample.exe Sqlite|MySql|PostgreSql|SqlServer "connection string"
    /// [records.json] [filter.json]. Without the files it inserts three records of its own and
    /// asks for class 1, newest first, limit 2.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Either callback sets Done, so Main's wait ends at whichever comes first. Main reads
        /// Error right after the wait, so only a disconnect reported by then fails the run.
        /// </summary>
        private sealed class EventHandler : IDatabaseEventHandler
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public string Error;

            public void OnConnected()
            {
                Console.WriteLine("OnConnected");
                Done.Set();
            }

            public void OnDisconnected(int error, string errorText)
            {
                Console.WriteLine($"OnDisconnected: {error} {errorText}");
                // A null errorText is replaced so that a non-null Error always means a disconnect
                // happened.
                Error = errorText ?? "disconnected";
                Done.Set();
            }
        }

        public static int Main(string[] args)
        {
            // The parse ignores case, so "sqlite" is accepted as well as "Sqlite".
            if (args.Length < 2 || !Enum.TryParse(args[0], true, out DatabaseType databaseType))
            {
                Console.WriteLine("Usage: AuditDatabaseExample Sqlite|MySql|PostgreSql|SqlServer \"connection string\" [records.json] [filter.json]");
                return 2;
            }

            // An OLE Automation date counts days, so rounding to 5 decimals keeps about 0.86 s of
            // precision. The defaults sit 0.002 days (about 173 s) and 0.001 days (about 86 s)
            // before now, which makes record 103 the newest.
            var now = Math.Round(DateTime.UtcNow.ToOADate(), 5);
            var records = args.Length > 2
                ? Serializer.Deserialize<List<AuditRecord>>(File.ReadAllText(args[2]))
                : new List<AuditRecord>
                {
                    new AuditRecord { Id = 101, Time = now - 0.002, Class = 1, Subclass = 1, Event = 10, UserId = 5, UserName = "admin", ResourceId1 = 20, ResourceTitle1 = "Camera 1", Text1 = "login" },
                    new AuditRecord { Id = 102, Time = now - 0.001, Class = 1, Subclass = 2, Event = 11, UserId = 5, UserName = "admin", ResourceId1 = 21, ResourceTitle1 = "Camera 2", Text1 = "view" },
                    new AuditRecord { Id = 103, Time = now, Class = 1, Subclass = 2, Event = 12, UserId = 6, UserName = "operator", ResourceId1 = 21, ResourceTitle1 = "Camera 2", Text1 = "export" }
                };
            // Classes and Orders use collection initializers, which add to the collections the
            // filter already holds. With the defaults, class 1, TimeDesc and Limit 2 should return
            // records 103 and then 102.
            var filter = args.Length > 3
                ? Serializer.Deserialize<AuditRecordFilter>(File.ReadAllText(args[3]))
                : new AuditRecordFilter { Classes = { 1 }, Orders = { AuditRecordFilter.Order.TimeDesc }, Limit = 2 };
            var configuration = new AuditConfiguration { DatabaseType = databaseType, ConnectionString = args[1] };

            var handler = new EventHandler();
            var database = new AuditDatabase(handler);
            try
            {
                // 1. Create the schema: on an empty database, else reset it.
                var test = Request(database, configuration, AuditCommanRequestType.TestDatabase);
                // Once the response is deserialized, the DatabaseInfo entry of Data is a JObject.
                // If Data or that entry is missing, info is null.
                var info = test.Data?[nameof(DatabaseInfo)] as Newtonsoft.Json.Linq.JObject;
                // Any message in the test response counts as failure, whatever Result says.
                if (test.Message != null)
                    return 1;
                // Only an explicit CanCreate of true chooses CreateSchema; false, or info missing
                // altogether, chooses ResetSchema.
                var create = Request(database, configuration, info?.Value<bool>(nameof(DatabaseInfo.CanCreate)) == true ? AuditCommanRequestType.CreateSchema : AuditCommanRequestType.ResetSchema);
                if (create.Result != 0)
                    return 1;

                // 2. Connect and wait for the outcome.
                database.SetConfiguration(new AuditDatabaseConfiguration { ConfigurationData = Serializer.Serialize(configuration), IsEnabled = true, SystemId = "example" });
                // There is no timeout here; the thread blocks until OnConnected or OnDisconnected
                // calls Set.
                handler.Done.WaitOne();
                if (handler.Error != null)
                    return 1;

                // 3. Insert.
                database.InsertRecords(records);
                Console.WriteLine($"Inserted {records.Count} records");

                // 4. Read back.
                var syncInfo = database.GetLastSyncInfo();
                // When GetLastSyncInfo returns null, both values print as empty text.
                Console.WriteLine($"GetLastSyncInfo: RefId={syncInfo?.RefId} Time={syncInfo?.Time}");
                var result = database.GetRecords(filter, out var isLimitExceeded);
                Console.WriteLine($"GetRecords {Serializer.Serialize(filter)}: {result.Count} records, isLimitExceeded={isLimitExceeded}");
                foreach (var record in result)
                    Console.WriteLine(Serializer.Serialize(record));
                // Returning from inside try still runs the finally block, so Terminate follows a
                // success or a failed step alike.
                return 0;
            }
            finally
            {
                // 5. Terminate.
                database.Terminate();
                Console.WriteLine("Terminated");
            }
        }

        /// <summary>
        /// Wraps a command in an AuditCommandRequest and sends it as JSON through
        /// TestConfiguration. It deserializes the JSON reply and prints Result, the Message only
        /// when present, the Log as-is, and Data serialized again.
        /// </summary>
        private static AuditCommandResponse Request(IAuditDatabase database, AuditConfiguration configuration, AuditCommanRequestType requestType)
        {
            // Each call gets a new RequestGuid, so the schema test and the create or reset
            // requests carry different ids.
            var request = new AuditCommandRequest { Configuration = configuration, RequestGuid = Guid.NewGuid(), RequestType = requestType };
            var response = Serializer.Deserialize<AuditCommandResponse>(database.TestConfiguration(Serializer.Serialize(request)));
            Console.WriteLine($"{requestType}: Result={response.Result}{(response.Message == null ? "" : " Message=" + response.Message)}");
            // Write, not WriteLine: the Log text is printed exactly as the database returned it.
            Console.Write(response.Log);
            if (response.Data != null)
                Console.WriteLine(Serializer.Serialize(response.Data));
            return response;
        }
    }
}
