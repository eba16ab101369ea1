using System.Collections.Generic;
using Serialization = VMSManagedDatabases.Serialization;

namespace VMSManagedDatabases
{
    /// <summary>
    /// Callbacks for connection state changes.
    /// </summary>
    public interface IDatabaseEventHandler
    {
        // Database operational events.
        void OnConnected();

        /// <summary>
        /// error and errorText describe why the connection was lost.
        /// </summary>
        void OnDisconnected(int error, string errorText);
    }

    // --------------------------------------------------------------------------------------------
    // Interface of the audit database managed library.
    // --------------------------------------------------------------------------------------------
    public interface IAuditDatabase
    {
        // Test database connectivity with the test configuration.
        string TestConfiguration(string data);

        // Set the Database Configuration.  Activates the database interface.
        void SetConfiguration(AuditDatabaseConfiguration config);

        // Terminate the Database Configuration.  Inactivates the database interface.
        void Terminate();

        // Perform audit insert.
        void InsertRecords(List<AuditRecord> records);

        // Get last sync info. Result will be returned synchronously.
        AuditSyncInfo GetLastSyncInfo();

        // Get audit records request.
        List<AuditRecord> GetRecords(AuditRecordFilter auditRecordFilter, out bool isLimitExceeded);
    }
}
