/*
 * Maps a DBSYNCINFO row; DbFactory.Test writes one and reads it back by the same SystemId to
 * compare RefId.
 */
namespace VMSManagedDatabases.Data
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("DBSYNCINFO")]
    public class DbSyncInfo
    {
        public long RefId { get; set; }
        public string SystemId { get; set; }
        public double Time { get; set; }
    }
}
