/*
 * Flat property bag for one audit event with no logic of its own, so every value is set and read
 * by the code that fills or consumes it.
 */
namespace VMSManagedDatabases
{
    public class AuditRecord
    {
        public int Class { get; set; }
        public int ConnectionId { get; set; }
        public int ConnectionType { get; set; }
        /// <summary>
        /// The date and time fields are doubles, not DateTime, so any conversion to a calendar
        /// value happens outside this class.
        /// </summary>
        public double Date1 { get; set; }
        public double Date2 { get; set; }
        public double Date3 { get; set; }
        public int Event { get; set; }
        /// <summary>
        /// Id is the only long here; the other identifiers are int.
        /// </summary>
        public long Id { get; set; }
        public int Number1 { get; set; }
        public int Number2 { get; set; }
        public int Number3 { get; set; }
        public string RemoteAddress { get; set; }
        public int ResourceId1 { get; set; }
        public int ResourceId2 { get; set; }
        public string ResourceTitle1 { get; set; }
        public string ResourceTitle2 { get; set; }
        public int Result { get; set; }
        public int ServerId { get; set; }
        public int Severity { get; set; }
        public int Subclass { get; set; }
        public string Text1{ get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public double Time { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}
