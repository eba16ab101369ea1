/*
 * Inserts ExternalAuditRecord entities through the EntityInserter base, using the SQL Server
 * options shared with SqlClientDbFactory and the SqlClient provider factory.
 */
using System.Data.Common;
using System.Data.SqlClient;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.SqlClient
{
    public class ExternalAuditRecordSqlClientInserter : EntityInserter<ExternalAuditRecord>
    {
        public ExternalAuditRecordSqlClientInserter()
        {
            DatabaseOptions = SqlClientDbFactory.DatabaseOptions;
        }

        protected override DbProviderFactory GetDbProviderFactory()
        {
            return SqlClientFactory.Instance;
        }
    }
}
