/*
 * Provides audit-log database access shared across SQL dialects: reading audit records by filter,
 * reading and upserting per-system sync markers, listing database details, and pruning the
 * AUDITLOG table by age and by row count. Queries run through Dapper on a connection the caller
 * supplies. Most reads go through Retry, which repeats a failed call up to three attempts while
 * the connection stays open. Derived classes supply the dialect-specific limit clause and SELECT
 * assembly, and may override chunk sizing or the cleanup methods. Cleanup deletes in Id-range
 * chunks and re-reads the Id bounds after each batch of chunks until nothing is left to delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Dapper;
using NLog;

namespace VMSManagedDatabases.Data
{
    /// <summary>
    /// Data access contract for audit records, sync markers, database details and retention
    /// cleanup; the transaction parameters default to null, so calls may run outside a transaction.
    /// </summary>
    public interface IAuditRepository
    {
        IList<ExternalAuditRecord> GetAuditRecords(AuditQueryFilter auditQueryFilter, DbConnection connection, DbTransaction transaction = null);
        DbSyncInfo GetDbSyncInfo(string systemId, DbConnection connection, DbTransaction transaction = null);
        void UpdateDbSyncInfo(DbSyncInfo dbSyncInfo, DbConnection connection, DbTransaction transaction = null);
        IList<DbDetails> GetDbDetails(DbConnection connection, DbTransaction transaction = null);

        long Cleanup(int maxDays, long maxRecords, DbConnection connection);
    }

    public abstract class AuditRepository
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Receives the MinId and MaxId column aliases of the bounds queries through Dapper's
        /// name-based mapping.
        /// </summary>
        private class MinMax
        {
            public long MinId { get; set; }
            public long MaxId { get; set; }
        }

        public AuditRepository()
        {
            Logger.Trace("");
        }

        /// <summary>
        /// Runs age-based pruning first, then count-based pruning on what remains, and returns the
        /// sum of rows deleted by both; a limit of zero or below skips that step.
        /// </summary>
        public virtual long Cleanup(int maxDays, long maxRecords, DbConnection connection)
        {
            var deleted = 0L;
            if (maxDays > 0)
            {
                deleted += CleanupDays(maxDays, connection);
            }

            if (maxRecords > 0)
            {
                deleted += CleanupRecords(maxRecords, connection);
            }

            return deleted;
        }

        /// <summary>
        /// Width of the Id range deleted by one statement; derived classes may override it and
        /// GetChunkCount.
        /// </summary>
        public virtual int GetChunkSize()
        {
            return 10000;
        }

        /// <summary>
        /// Maximum number of chunks deleted per pass before the Id bounds are read again, so with
        /// the defaults one pass spans at most 100 × 10000 Ids.
        /// </summary>
        public virtual int GetChunkCount()
        {
            return 100;
        }

        /// <summary>
        /// Deletes rows whose Time is older than the given number of days, in passes: each pass
        /// reads the Id bounds of the old rows, deletes up to GetChunkCount Id ranges, then repeats
        /// until the bounds query finds nothing.
        /// </summary>
        public virtual long CleanupDays(int days, DbConnection connection)
        {
            var sw = Stopwatch.StartNew();

            var chunkSize = GetChunkSize();
            var chunkCount = GetChunkCount();
            var deleted = 0L;
            while (true)
            {
                // Time is compared as an OLE Automation date, and the int cast drops the time of
                // day: with today at 45000.75 and days = 30 the threshold is 44970, midnight UTC
                // thirty days back. It is recomputed on every pass.
                double threshold = (int)DateTime.UtcNow.ToOADate() - days;

                var csw = Stopwatch.StartNew();
                const string minAmxSql =
                    "SELECT MIN(Id) as MinId, MAX(Id) as MaxId FROM AUDITLOG WHERE Time<@Time;";
                var minMax = Retry(
                    () => connection.Query<MinMax>(minAmxSql, new { Time = threshold }),
                    r => r < 3 && connection.State == ConnectionState.Open).Single();

                // With no matching rows MAX yields null, the mapped MaxId stays 0, and the loop
                // ends.
                if (minMax.MaxId == 0) break;

                var startIndex = minMax.MinId;
                // Exclusive upper bound one past the highest old Id, so the last old row falls
                // inside the final range.
                var lastIndex = minMax.MaxId + 1;

                if (startIndex >= lastIndex)
                    break;
                const string dsql =
                    "DELETE FROM AUDITLOG WHERE Time<@Time AND Id>=@MinId AND Id<@MaxId;";
                int chunk = 0;
                // Example: MinId 5, MaxId 25004 and chunk size 10000 give lastIndex 25005 and the
                // ranges [5,10005), [10005,20005), [20005,25005); the last end is clamped to
                // lastIndex.
                for (long i = startIndex; i < lastIndex && chunk < chunkCount; i += chunkSize, chunk++)
                {
                    var end = i + chunkSize;
                    if (end > lastIndex)
                        end = lastIndex;
                    // Each chunk delete gets a 300-second command timeout; the bounds query is
                    // retried but the deletes are not.
                    deleted += connection.Execute(
                        dsql,
                        new
                        {
                            Time = threshold, MinId = i, MaxId = end
                        }, commandTimeout: 300);
                    Logger.Trace($"chunk >={i} <{end} in {csw.Elapsed}");
                }

                Logger.Debug($"Deleted chunk >={startIndex} <{lastIndex} in {csw.Elapsed}");
            }

            sw.Stop();
            Logger.Debug($"Deleted {deleted} in {sw.Elapsed}");

            return deleted;
        }

        /// <summary>
        /// Keeps only the highest maxRecords Ids by deleting every row with an Id below MaxId -
        /// maxRecords + 1, in the same chunked passes as CleanupDays.
        /// </summary>
        public virtual long CleanupRecords(long maxRecords, DbConnection connection)
        {
            var sw = Stopwatch.StartNew();

            var chunkSize = GetChunkSize();
            var chunkCount = GetChunkCount();
            var deleted = 0L;
            while (true)
            {
                const string minAmxSql =
                "SELECT MIN(Id) as MinId, MAX(Id) as MaxId FROM AUDITLOG;";
                var minMax = Retry(
                    () => connection.Query<MinMax>(minAmxSql), r => r < 3 && connection.State == ConnectionState.Open)
                    .Single();

                if (minMax.MaxId == 0) break;

                var startIndex = minMax.MinId;
                // Example: MaxId 1000 and maxRecords 100 give lastIndex 901, so Ids 901 to 1000
                // remain; the limit counts Id span, so gaps in the Ids leave fewer than maxRecords
                // rows.
                var lastIndex = minMax.MaxId - maxRecords + 1;

                // Also reached when the table holds no more than maxRecords Ids, since lastIndex
                // is then at or below MinId.
                if (startIndex >= lastIndex)
                    break;

                var csw = Stopwatch.StartNew();
                const string dsql =
                    "DELETE FROM AUDITLOG WHERE Id>=@MinId AND Id<@MaxId;";
                int chunk = 0;
                for (long i = startIndex; i < lastIndex && chunk < chunkCount; i += chunkSize, chunk++)
                {
                    var end = i + chunkSize;
                    if (end > lastIndex) end = lastIndex;
                    deleted += connection.Execute(
                        dsql,
                        new
                        {
                            MinId = i, MaxId = end
                        });
                    Logger.Trace($"chunk >={i} <{end} in {csw.Elapsed}");
                }

                Logger.Debug($"Deleted chunk >={startIndex} <{lastIndex} in {csw.Elapsed}");
            }

            sw.Stop();
            Logger.Debug($"Deleted {deleted} in {sw.Elapsed}");

            return deleted;
        }

        /// <summary>
        /// Returns every DBDETAILS row, retried like the other reads.
        /// </summary>
        public IList<DbDetails> GetDbDetails(DbConnection connection, DbTransaction transaction = null)
        {
            Logger.Trace("");
            const string sql = "SELECT * FROM DBDETAILS;";
            return Retry(() => connection.Query<DbDetails>(sql, transaction: transaction),
                r => r < 3 && connection.State == ConnectionState.Open).ToList();
        }

        public IList<ExternalAuditRecord> GetAuditRecords(AuditQueryFilter auditQueryFilter, DbConnection connection, DbTransaction transaction = null)
        {
            Logger.Trace("");

            var limit = GetLimitClause(auditQueryFilter);
            var where = GetWhereClause(auditQueryFilter);
            var orderBy = GetOrderByClause(auditQueryFilter);

            var sql = GetSelectSql("*", "AUDITLOG", where, orderBy, limit);

            return Retry(() => connection.Query<ExternalAuditRecord>(sql, auditQueryFilter, transaction),
                r => r < 3 && connection.State == ConnectionState.Open).ToList();
        }

        /// <summary>
        /// Calls method and, on any exception, passes check the number of attempts made so far;
        /// true tries again, false rethrows. With r &lt; 3: attempt 1 fails and check(1) is true,
        /// attempt 2 fails and check(2) is true, attempt 3 fails and check(3) is false, so there
        /// are three attempts at most and no delay between them.
        /// </summary>
        protected TResult Retry<TResult>(Func<TResult> method, Func<int, bool> check)
        {
            var retries = 0;
            while (true)
            {
                try
                {
                    retries++;
                    return method();
                }
                catch
                {
                    if (check(retries)) continue;
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns null when no row exists for systemId.
        /// </summary>
        public DbSyncInfo GetDbSyncInfo(string systemId, DbConnection connection, DbTransaction transaction = null)
        {
            Logger.Trace("");
            return Retry(
                () => connection.Query<DbSyncInfo>("SELECT * FROM DBSYNCINFO WHERE SystemId=@SystemId;", new DbSyncInfo { SystemId = systemId }, transaction),
                r => r < 3 && connection.State == ConnectionState.Open).FirstOrDefault();
        }

        /// <summary>
        /// Upserts by reading the row for SystemId, then inserting it when absent or updating RefId
        /// and Time when present; neither statement is retried.
        /// </summary>
        private void UpdateDbSyncInfo(DbConnection connection, DbSyncInfo dbSyncInfo, DbTransaction transaction)
        {
            var exisingDbSyncInfo = connection.Query<DbSyncInfo>("SELECT * FROM DBSYNCINFO WHERE SystemId=@SystemId;", dbSyncInfo, transaction).FirstOrDefault();
            var sql = exisingDbSyncInfo == null
                ? "INSERT INTO DBSYNCINFO (SystemId, RefId, Time) VALUES (@SystemId, @RefId, @Time);"
                : "UPDATE DBSYNCINFO SET RefId=@RefId, Time=@Time WHERE SystemId=@SystemId;";
            connection.Execute(sql, dbSyncInfo, transaction);
        }

        /// <summary>
        /// Public entry point with the interface's argument order; forwards to the private
        /// overload.
        /// </summary>
        public void UpdateDbSyncInfo(DbSyncInfo dbSyncInfo, DbConnection connection, DbTransaction transaction = null)
        {
            UpdateDbSyncInfo(connection, dbSyncInfo, transaction);
        }

        protected string GenerateGetAuditRecordsQuery(AuditQueryFilter auditQueryFilter)
        {
            var wheres = new List<string>();
            if (auditQueryFilter.Since > 0)
            {
                var since = @"Time>=@Since";
                wheres.Add(since);
            }
            if (auditQueryFilter.Till > 0)
            {
                var till = @"Time<@Till";
                wheres.Add(till);
            }
            if (auditQueryFilter.Classes?.Count > 0)
            {
                var classes = string.Join(",", auditQueryFilter.Classes);
                var clause = @"Class IN (" + classes + ")";
                wheres.Add(clause);
            }
            if (auditQueryFilter.Subclasses?.Count > 0)
            {
                var subclasses = string.Join(",", auditQueryFilter.Subclasses);
                var clause = @"Subclass IN (" + subclasses + ")";
                wheres.Add(clause);
            }
            if (auditQueryFilter.Events?.Count > 0)
            {
                var events = string.Join(",", auditQueryFilter.Events);
                var clause = @"Event IN (" + events + ")";
                wheres.Add(clause);
            }
            if (auditQueryFilter.Resources?.Count > 0)
            {
                var resources = string.Join(",", auditQueryFilter.Resources);
                // A resource matches through any of three columns; the outer parentheses keep
                // these ORs from mixing with the surrounding ANDs.
                var clause = string.Join(" OR ", @"UserId IN (" + resources + ")", @"ResourceId1 IN (" + resources + ")", @"ResourceId2 IN (" + resources + ")");
                wheres.Add("(" + clause + ")");
            }

            if (wheres.Any() == false)
                return null;

            return string.Join(" AND ", wheres);
        }

        protected string GetOrderByClause(AuditQueryFilter auditQueryFilter)
        {
            // Only the first entry of Orders counts; a null or empty list, or any other order,
            // sorts ascending by Time.
            var desc = auditQueryFilter.Orders?.FirstOrDefault() ==
                       AuditRecordFilter.Order.TimeDesc
                ? " DESC"
                : (string)null;
            // Concatenating the null case appends nothing, which gives " ORDER BY Time".
            var orderBy = " ORDER BY Time" + desc;
            return orderBy;
        }

        protected string GetWhereClause(AuditQueryFilter auditQueryFilter)
        {
            var wheres = GenerateGetAuditRecordsQuery(auditQueryFilter);
            if (String.IsNullOrWhiteSpace(wheres))
                return null;
            // The fragment begins with a space and wraps all conditions in one pair of
            // parentheses.
            return @" WHERE (" + wheres + ")";
        }

        /// <summary>
        /// Dialect-specific row-limit fragment for the given filter.
        /// </summary>
        protected abstract string GetLimitClause(AuditQueryFilter auditQueryFilter);

        /// <summary>
        /// Combines the column list and table with the where, orderBy and limit fragments into
        /// dialect-specific SQL; where is null when no filter applies.
        /// </summary>
        protected abstract string GetSelectSql(string what, string from, string where, string orderBy, string limit);
    }
}
