/*
 * Plain settings holder: configuration text, an enabled flag and a system identifier.
 */
namespace VMSManagedDatabases
{
    public class AuditDatabaseConfiguration
    {
        public string ConfigurationData { get; set; }
        public bool IsEnabled { get; set; }
        public string SystemId { get; set; }
    }
}
