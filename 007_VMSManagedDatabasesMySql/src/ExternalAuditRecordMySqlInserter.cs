/*
 * Supplies the MySQL pieces of the generic audit-record inserter: the MySQL provider factory and
 * shared database options.
 */
using System.Data.Common;
using MySql.Data.MySqlClient;
using NLog;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.MySql
{
    public class ExternalAuditRecordMySqlInserter : EntityInserter<ExternalAuditRecord>
    {
        public ExternalAuditRecordMySqlInserter()
        {
            // Reuses the static options from MySqlDbFactory, so parameter naming and batch limits
            // match the factory.
            DatabaseOptions = MySqlDbFactory.DatabaseOptions;
        }

        protected override DbProviderFactory GetDbProviderFactory()
        {
            return MySqlClientFactory.Instance;
        }
    }
}
