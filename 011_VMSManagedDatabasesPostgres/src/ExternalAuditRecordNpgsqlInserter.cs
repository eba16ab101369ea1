/*
 * Connects the shared entity inserter for ExternalAuditRecord to PostgreSQL through the Npgsql
 * provider factory and the shared Npgsql database options.
 */
using System.Data.Common;
using Npgsql;
using VMSManagedDatabases.Data;

namespace VMSManagedDatabases.Postgres
{
	public class ExternalAuditRecordNpgsqlInserter : EntityInserter<ExternalAuditRecord>
	{
		public ExternalAuditRecordNpgsqlInserter()
		{
			DatabaseOptions = NpgsqlDbFactory.DatabaseOptions;
		}

		protected override DbProviderFactory GetDbProviderFactory()
		{
			return NpgsqlFactory.Instance;
		}
	}
}
