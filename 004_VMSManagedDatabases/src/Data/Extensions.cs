/*
 * Maps audit data between the library's types and the data layer's types. AuditRecord maps to an
 * ExternalAuditRecord row and back, DbSyncInfo to AuditSyncInfo, and AuditRecordFilter to
 * AuditQueryFilter; there is also a CLR type to DbType lookup. The two record mappings copy the
 * same fields in both directions. The only asymmetry is the Id: it goes into RefId on the way out
 * and comes back from RefId, so the row's database-generated Id never reaches an AuditRecord.
 */
namespace VMSManagedDatabases.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Conversions between the library's records and filters and the data layer's rows, and the
    /// DbType of a mapped property.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Only these four CLR types have a mapping. The lookup is by exact Type, so int? or any
        /// other type falls through to DbType.Object.
        /// </summary>
        private static readonly Dictionary<Type, DbType> DbTypes = new Dictionary<Type, DbType>
        {
            { typeof(int), DbType.Int32 },
            { typeof(long), DbType.Int64 },
            { typeof(double), DbType.Double },
            { typeof(string), DbType.String }
        };

        /// <summary>
        /// The DbType of the property types the mapped entities use; any other type is DbType.Object.
        /// </summary>
        public static DbType GetDbType(this Type type)
        {
            // For example, typeof(double) gives DbType.Double, while typeof(bool) or
            // typeof(DateTime) gives DbType.Object.
            return DbTypes.TryGetValue(type, out var dbType) ? dbType : DbType.Object;
        }

        /// <summary>
        /// The record's own Id is kept as RefId; the row's Id is left to the database.
        /// </summary>
        public static ExternalAuditRecord ToExternalAuditRecord(this AuditRecord record)
        {
            // Id is not set, so it keeps its default of 0 until the database assigns one. A null
            // record throws NullReferenceException on the first property read.
            return new ExternalAuditRecord
            {
                RefId = record.Id,
                Time = record.Time,
                Class = record.Class,
                Subclass = record.Subclass,
                Event = record.Event,
                Severity = record.Severity,
                UserId = record.UserId,
                UserName = record.UserName,
                ResourceId1 = record.ResourceId1,
                ResourceTitle1 = record.ResourceTitle1,
                ResourceId2 = record.ResourceId2,
                ResourceTitle2 = record.ResourceTitle2,
                Text1 = record.Text1,
                Text2 = record.Text2,
                Text3 = record.Text3,
                Number1 = record.Number1,
                Number2 = record.Number2,
                Number3 = record.Number3,
                Date1 = record.Date1,
                Date2 = record.Date2,
                Date3 = record.Date3,
                ServerId = record.ServerId,
                ConnectionId = record.ConnectionId,
                ConnectionType = record.ConnectionType,
                RemoteAddress = record.RemoteAddress,
                Result = record.Result
            };
        }

        /// <summary>
        /// Gives the record back with the Id it was inserted with (RefId).
        /// </summary>
        public static AuditRecord ToAuditRecord(this ExternalAuditRecord record)
        {
            // Round trip: an AuditRecord with Id 42 is stored with RefId 42 under a row Id of,
            // say, 7. Reading that row back gives Id 42 again, and the 7 is dropped.
            return new AuditRecord
            {
                Id = record.RefId,
                Time = record.Time,
                Class = record.Class,
                Subclass = record.Subclass,
                Event = record.Event,
                Severity = record.Severity,
                UserId = record.UserId,
                UserName = record.UserName,
                ResourceId1 = record.ResourceId1,
                ResourceTitle1 = record.ResourceTitle1,
                ResourceId2 = record.ResourceId2,
                ResourceTitle2 = record.ResourceTitle2,
                Text1 = record.Text1,
                Text2 = record.Text2,
                Text3 = record.Text3,
                Number1 = record.Number1,
                Number2 = record.Number2,
                Number3 = record.Number3,
                Date1 = record.Date1,
                Date2 = record.Date2,
                Date3 = record.Date3,
                ServerId = record.ServerId,
                ConnectionId = record.ConnectionId,
                ConnectionType = record.ConnectionType,
                RemoteAddress = record.RemoteAddress,
                Result = record.Result
            };
        }

        /// <summary>
        /// Copies just RefId and Time into a new AuditSyncInfo.
        /// </summary>
        public static AuditSyncInfo ToAuditSyncInfo(this DbSyncInfo dbSyncInfo)
        {
            return new AuditSyncInfo { RefId = dbSyncInfo.RefId, Time = dbSyncInfo.Time };
        }

        /// <summary>
        /// Copies the time range, the class, subclass, event and resource criteria, the orders and
        /// the limit member for member, applying no checks or defaults.
        /// </summary>
        public static AuditQueryFilter ToAuditRecordFilter(this AuditRecordFilter filter)
        {
            return new AuditQueryFilter
            {
                Since = filter.Since,
                Till = filter.Till,
                Classes = filter.Classes,
                Subclasses = filter.Subclasses,
                Events = filter.Events,
                Resources = filter.Resources,
                Orders = filter.Orders,
                Limit = filter.Limit
            };
        }
    }
}
