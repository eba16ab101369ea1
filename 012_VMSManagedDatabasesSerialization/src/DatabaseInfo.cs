/*
 * Reports a target database's state: whether it is empty, can be created or reset, and is valid,
 * plus its current and required version numbers.
 */
namespace VMSManagedDatabases.Serialization
{
    public class DatabaseInfo
    {
        public bool IsEmpty { get; set; }
        public bool CanCreate { get; set; }
        public bool CanReset { get; set; }
        public int RequiredVersion { get; set; }
        public int Version { get; set; }
        public bool IsValid { get; set; }
    }
}
