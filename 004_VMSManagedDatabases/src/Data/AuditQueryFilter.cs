/*
 * Query-side set of audit filter fields; DbFactory.Test builds one with only Limit set.
 */
namespace VMSManagedDatabases.Data
{
    using System.Collections.Generic;

    public class AuditQueryFilter
    {
        /// <summary>
        /// Unlike AuditRecordFilter, the constructor leaves Orders null, so code reading Orders
        /// must check for null before enumerating it.
        /// </summary>
        public AuditQueryFilter()
        {
            this.Resources = new List<int>();
            this.Classes = new List<int>();
            this.Subclasses = new List<int>();
            this.Events = new List<int>();
            // Same starting values as AuditRecordFilter: -1 for both time bounds and 0 for Limit.
            this.Since = -1;
            this.Till = -1;
            this.Limit = 0;
        }

        public List<int> Classes { get; set; }
        public List<int> Events { get; set; }
        public int Limit { get; set; }
        public List<AuditRecordFilter.Order> Orders { get; set; }
        public List<int> Resources { get; set; }
        public double Since { get; set; }
        public List<int> Subclasses { get; set; }
        public double Till { get; set; }
    }
}
