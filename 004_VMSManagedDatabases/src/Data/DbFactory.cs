/*
 * Checks and probes an audit database through a provider-specific subclass, which supplies the
 * connection, repository, inserter and initializer. Initialize reads the single DBDETAILS row,
 * requires its DbId to equal the static DbId and compares its version with RequiredVersion. Test
 * runs the same checks without throwing, then exercises sync-info and audit reads and writes
 * inside uncommitted transactions, reporting each step through the log callback and a DatabaseInfo
 * result. Clear and Create pass the connection to the subclass's initializer.
 */
namespace VMSManagedDatabases.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using NLog;
    using Serialization;

    public abstract class DbFactory : IDbFactory
    {
        public abstract string Name { get; }

        /// <summary>
        /// Reads the table_name column of each row in the provider's "Tables" schema collection;
        /// virtual so a subclass can replace the lookup.
        /// </summary>
        protected virtual IList<string> GetTables(DbConnection connection)
        {
            var db = connection.GetSchema("Tables");
            var tableLookup = db.Select().Select(x => x["table_name"]).Cast<string>();
            return tableLookup.ToList();
        }

        public abstract IInserter<ExternalAuditRecord> GetAuditInserter();
        public abstract DbConnection GetDbConnection();
        public abstract IAuditRepository GetRepository();

        public void Initialize(DbConnection connection)
        {
            GetTables(connection);
            var repository = GetRepository();
            // Single throws if DBDETAILS has no row or more than one, so Initialize never goes on
            // with an ambiguous identity.
            var details = repository.GetDbDetails(connection).Single();

            if (details.DbId != DbId)
            {
                throw new InvalidOperationException("Database Id mismatch.");
            }

            // An exact version match needs nothing more; an older stored version goes to Upgrade
            // and a newer one is rejected.
            if (details.DbVersion == RequiredVersion)
            {
                return;
            }

            if (details.DbVersion < RequiredVersion)
            {
                Upgrade(connection);
            }
            else
            {
                throw new InvalidOperationException("Database Version is newer than required.");
            }
        }

        public DatabaseInfo Test(DbConnection connection, Action<string> log)
        {
            // Early returns below hand back this partly filled result: IsEmpty and CanCreate are
            // always set, Version and CanReset only once the DbId matches, IsValid only after
            // every probe has run.
            var result = new DatabaseInfo { RequiredVersion = RequiredVersion };
            var tables = this.GetTables(connection);
            result.IsEmpty = !tables.Any();
            result.CanCreate = result.IsEmpty;
            var repository = this.GetRepository();
            DbDetails details;

            try
            {
                // SingleOrDefault yields null for an empty table but still throws for several
                // rows; that case and query errors both land in the catch.
                details = repository.GetDbDetails(connection).SingleOrDefault();
            }
            catch (Exception e)
            {
                log("GetDbDetails - Failed");
                log($"{e.HResult} {e.Message}");
                return result;
            }

            if (details == null)
            {
                log("GetDbDetails - Failed: no records returned");
                return result;
            }

            if (details.DbId != DbId)
            {
                log("GetDbDetails - Failed: wrong database Id");
                return result;
            }
            
            result.Version = details.DbVersion;
            result.CanReset = true;

            // A version mismatch still reports Version and CanReset but stops before any write
            // probe.
            if (details.DbVersion != RequiredVersion)
            {
                log($"DbDetails - Failed: returned {details.DbVersion}, expected {RequiredVersion}");
                return result;
            }
            
            log("GetDbDetails - Passed");
            var hasFailed = false;

            // Neither probe transaction is committed, so the test rows are rolled back when the
            // transaction is disposed.
            using (var transaction = connection.BeginTransaction())
            {
                var writeEntity = new DbSyncInfo
                {
                    RefId = 1000,
                    SystemId = "D1B69C00 - 5AE6 - 4AA6 - 8F6A - 74599E52E8A5",
                    Time = 40000
                };

                try
                {
                    repository.UpdateDbSyncInfo(writeEntity, connection, transaction);
                }
                catch (Exception e)
                {
                    log($"UpdateDbSyncInfo - Failed: {e.HResult} {e.Message}");
                    hasFailed = true;
                }

                try
                {
                    var readEntity = repository.GetDbSyncInfo(writeEntity.SystemId, connection, transaction);

                    // A missing or different record is only logged; hasFailed is set by exceptions
                    // alone, so IsValid can be true even when this comparison fails.
                    if (readEntity?.RefId == writeEntity.RefId)
                    {
                        log("GetDbSyncInfo - Passed");
                    }
                    else
                    {
                        log("GetDbSyncInfo - Failed: wrong record returned");
                    }
                }
                catch (Exception e)
                {
                    log($"GetDbSyncInfo - Failed: {e.HResult} {e.Message}");
                    hasFailed = true;
                }
            }

            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    var auditInserter = this.GetAuditInserter();

                    auditInserter.Insert(new[]
                    {
                        new ExternalAuditRecord
                        {
                            RefId = -1,
                            ResourceId1 = -1
                        }
                    }, connection, transaction);

                    log("InsertAudit - Passed");
                }
                catch (Exception e)
                {
                    log($"InsertAudit - Failed: {e.HResult} {e.Message}");
                    hasFailed = true;
                }

                try
                {
                    // Passes only when exactly one record comes back for Limit = 1; the query
                    // shares the insert's transaction, so the uncommitted probe row can be
                    // counted. A null list or zero rows is logged but leaves hasFailed unchanged.
                    if (repository.GetAuditRecords(new AuditQueryFilter { Limit = 1}, connection, transaction)?.Count == 1)
                    {
                        log("GetAuditRecords - Passed");
                    }
                    else
                    {
                        log("GetAuditRecords - Failed: No records returned");
                    }
                }
                catch (Exception e)
                {
                    log($"GetAuditRecords - Failed: {e.HResult} {e.Message}");
                    hasFailed = true;
                }
            }

            result.IsValid = !hasFailed;
            return result;
        }

        /// <summary>
        /// Clear and Create each ask the subclass for an initializer bound to the given connection
        /// and delegate to it.
        /// </summary>
        public void Clear(DbConnection connection)
        {
            var initializer = this.GetDatabaseInitializer(connection);
            initializer.Clear();
        }

        public void Create(DbConnection connection)
        {
            var initializer = this.GetDatabaseInitializer(connection);
            initializer.Create();
        }

        protected abstract IDatabaseInitializer GetDatabaseInitializer(DbConnection connection);

        /// <summary>
        /// Expected DBDETAILS.DbId; any other value makes Initialize throw and Test return early.
        /// </summary>
        public static string DbId { get; } = "63E086B1-5820-4B7E-965F-309F4BEDC144";
        /// <summary>
        /// Schema version this code accepts; for example, a stored version 0 goes to Upgrade and a
        /// stored 2 throws in Initialize.
        /// </summary>
        public static int RequiredVersion { get; } = 1;

        private void Upgrade(DbConnection connection)
        {
            throw new NotImplementedException("Upgrade");
        }

        /// <summary>
        /// Built once from ExternalAuditRecord and shared by subclasses that need its mapping.
        /// </summary>
        protected static readonly EntityMapping ExternalAuditRecordMapping = EntityMappingHelpers.GetEntityMapping(typeof(ExternalAuditRecord));
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
