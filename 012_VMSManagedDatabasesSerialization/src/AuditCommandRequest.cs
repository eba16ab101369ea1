/*
 * Holds a command request for an audit database: its configuration, the command kind and a GUID,
 * which AuditCommandResponse also carries as RequestGuid.
 */
namespace VMSManagedDatabases.Serialization
{
    using System;

    public enum AuditCommanRequestType
    {
        /// <summary>
        /// None is the enum's zero value, so a request whose RequestType is never set reads as
        /// None.
        /// </summary>
        None,

        TestConnection,

        TestDatabase,

        CreateSchema,

        ResetSchema
    }

    public class AuditCommandRequest
    {
        public AuditConfiguration Configuration { get; set; }

        public Guid RequestGuid { get; set; }

        public AuditCommanRequestType RequestType { get; set; }
    }
}
