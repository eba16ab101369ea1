/*
 * Contract that inserts a sequence of items on a supplied connection, with an optional
 * transaction.
 */
using System.Collections.Generic;
using System.Data;

namespace VMSManagedDatabases.Data
{
    public interface IInserter<T>
    {
        int Insert(IEnumerable<T> items, IDbConnection connection, IDbTransaction transaction = null);
    }
}
