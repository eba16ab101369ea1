/*
 * Per-backend factory contract: a name, new connections, the repository and the audit inserter,
 * plus Test, Create, Clear and Initialize, each run on a given connection; Test reports through
 * the log callback.
 */
using System.Data.Common;
using VMSManagedDatabases.Serialization;

namespace VMSManagedDatabases.Data
{
    public interface IDbFactory
    {
        string Name { get; }
        IAuditRepository GetRepository();

        DbConnection GetDbConnection();

        DatabaseInfo Test(DbConnection connection, System.Action<string> log);

        void Create(DbConnection connection);

        void Clear(DbConnection connection);

        void Initialize(DbConnection connection);

        IInserter<ExternalAuditRecord> GetAuditInserter();
    }
}
