/*
 * Contract with parameterless Clear and Create operations for database setup.
 */
namespace VMSManagedDatabases.Data
{
    public interface IDatabaseInitializer
    {
        void Clear();

        void Create();
    }
}
