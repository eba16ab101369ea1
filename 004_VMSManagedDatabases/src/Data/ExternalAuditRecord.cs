/*
 * Entity for the audit table, mapped through data annotations. Key and DatabaseGenerated make Id
 * an identity column filled on insert, and every other property is a plain column.
 * Extensions.ToExternalAuditRecord and ToAuditRecord copy these columns to and from AuditRecord.
 */
namespace VMSManagedDatabases.Data
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// One AUDITLOG row: an AuditRecord whose own id is kept as RefId, under the Id the database
    /// generates.
    /// </summary>
    [Table("AUDITLOG")]
    public class ExternalAuditRecord
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public long RefId { get; set; }
        /// <summary>
        /// Time and the three Date columns are stored as double, which Extensions.GetDbType maps to
        /// DbType.Double.
        /// </summary>
        public double Time { get; set; }
        public int Class { get; set; }
        public int Subclass { get; set; }
        public int Event { get; set; }
        public int Severity { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Text columns may be null; no Required or length annotation constrains them.
        /// </summary>
        public string UserName { get; set; }
        public int ResourceId1 { get; set; }
        public string ResourceTitle1 { get; set; }
        public int ResourceId2 { get; set; }
        public string ResourceTitle2 { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string Text3 { get; set; }
        public int Number1 { get; set; }
        public int Number2 { get; set; }
        public int Number3 { get; set; }
        public double Date1 { get; set; }
        public double Date2 { get; set; }
        public double Date3 { get; set; }
        public int ServerId { get; set; }
        public int ConnectionId { get; set; }
        public int ConnectionType { get; set; }
        public string RemoteAddress { get; set; }
        public int Result { get; set; }
    }
}
