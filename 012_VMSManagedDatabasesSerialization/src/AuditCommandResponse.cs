/*
 * Carries the outcome of an audit command as a message, an integer result code, log text, a GUID
 * and a string-keyed data map.
 */
namespace VMSManagedDatabases.Serialization
{
    using System.Collections.Generic;

    public class AuditCommandResponse
    {
        public string Message { get; set; }

        public int Result { get; set; }

        public System.Guid RequestGuid { get; set; }

        public string Log { get; set; }

        /// <summary>
        /// Values are typed as object, so each entry must be cast or converted before use.
        /// </summary>
        public Dictionary<string, object> Data { get; set; }
    }
}
