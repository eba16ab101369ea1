/*
 * Describes which audit records to request: resource, class, subclass and event identifier lists,
 * a time window, a row limit and sort orders.
 */
namespace VMSManagedDatabases
{
    using System.Collections.Generic;

    public class AuditRecordFilter
    {
        public AuditRecordFilter()
        {
            // Every list gets an empty instance, so callers can add to them without null checks.
            this.Resources = new List<int>();
            this.Classes = new List<int>();
            this.Subclasses = new List<int>();
            this.Events = new List<int>();
            this.Orders = new List<Order>();
            this.Since = -1;
            this.Till = -1;
            this.Limit = 0;
        }

        /// <summary>
        /// With explicit values 1 and 2, default(Order), which is 0, is not a named member.
        /// </summary>
        public enum Order
        {
            TimeAsc = 1,
            TimeDesc = 2
        }

        public List<int> Classes { get; set; }
        public List<int> Events { get; set; }
        public int Limit { get; set; }
        public List<Order> Orders { get; set; }
        public List<int> Resources { get; set; }
        public double Since { get; set; }
        public List<int> Subclasses { get; set; }
        public double Till { get; set; }
    }
}
