/*
 * Describes an audit database: its connection string, engine type, retention limits by age in days
 * and by record count, and an extra string payload.
 */
namespace VMSManagedDatabases.Serialization
{
    using Newtonsoft.Json;

    /// <summary>
    /// Members start at 1, so a default DatabaseType is 0 and matches no named engine.
    /// </summary>
    public enum DatabaseType
    {
        PostgreSql = 1,
        MySql = 2,
        SqlServer = 3,
        Sqlite = 4
    }

    public class AuditConfiguration
    {
        public string ConnectionString { get; set; }

        public DatabaseType DatabaseType { get; set; }

        public int MaxDaysToKeep { get; set; }

        public long MaxRecordsToKeep { get; set; }

        public string Data { get; set; }
    }
}
