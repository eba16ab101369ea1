/*
 * Gives Inserter one EntityMapping per closed type T, built once by the static initializer.
 */
namespace VMSManagedDatabases
{
    using Data;

    public abstract class EntityInserter<T> : Inserter<T>
    {
        private static readonly EntityMapping Em = EntityMappingHelpers.GetEntityMapping(typeof(T));

        protected override EntityMapping GetEntityMapping()
        {
            return Em;
        }
    }
}
