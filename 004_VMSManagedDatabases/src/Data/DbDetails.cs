/*
 * Maps the DBDETAILS row that DbFactory checks for the database identifier and schema version.
 */
namespace VMSManagedDatabases.Data
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("DBDETAILS")]
    public class DbDetails
    {
        public string DbId { get; set; }
        public int DbVersion { get; set; }
    }
}
