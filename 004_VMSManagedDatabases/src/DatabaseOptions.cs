/*
 * Naming and batching settings: delegates that produce parameter, table and column names, plus
 * limits on parameters and rows.
 */
namespace VMSManagedDatabases
{
    using System;
    using Data;

    public class DatabaseOptions
    {
        /// <summary>
        /// Differs from a plain new instance only in MaxParameters, 100 instead of 2100;
        /// ColumnNameFunc keeps its initializer.
        /// </summary>
        public static DatabaseOptions GetDefault()
        {
            var options = new DatabaseOptions
            {
                ParameterNameFunc = x => $"@p{x}",
                TableNameFunc = x => x.TableName,
                MaxParameters = 100,
                MaxRows = 1
            };
            
            return options;
        }

        public Func<PropertyMapping, string> ColumnNameFunc { get; set; } = x => x.ColumnName;
        public int MaxParameters { get; set; } = 2100;
        public int MaxRows { get; set; } = 1;
        public Func<int, string> ParameterNameFunc { get; set; } = x => $"@p{x}";
        public Func<EntityMapping, string> TableNameFunc { get; set; } = x => x.TableName;
    }
}
