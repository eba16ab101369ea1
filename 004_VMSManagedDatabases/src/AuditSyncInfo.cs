/*
 * Pairs a long reference identifier with a double time value.
 */
namespace VMSManagedDatabases
{
    public class AuditSyncInfo
    {
        public long RefId { get; set; }
        public double Time { get; set; }
    }
}
