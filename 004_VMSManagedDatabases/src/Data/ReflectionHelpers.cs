/*
 * Builds compiled delegates that read or write a named member of an object held as object, so
 * callers can reach properties chosen at run time. Each call compiles a new expression tree, so
 * reusing a returned delegate avoids compiling again.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace VMSManagedDatabases.Data
{
    public static class ReflectionHelpers
    {
        /// <summary>
        /// Creates a property value setter delegate.
        /// </summary>
        /// <param name="type">Declaring type.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Result delegate.</returns>
        public static Action<object,object> CreateSetterDelegate(Type type, string propertyName)
        {
            // entity=> {value=>{((type)entity).property=((type.property.PropertyType)value}}

            var entityType = Expression.Parameter(typeof(object), "obj");
            // Casting the instance to the declaring type throws InvalidCastException when the
            // delegate is called with an object of another type.
            var convertedEntity = Expression.Convert(entityType, type);

            var valueType = Expression.Parameter(typeof(object), "value");
            // GetProperty returns null when there is no public property of that name, and the
            // PropertyType access on the next line then throws.
            var propertyInfo = type.GetProperty(propertyName);
            // The incoming value is cast or unboxed to the exact property type, so a value of
            // another runtime type throws InvalidCastException.
            var convertedValue = Expression.ConvertChecked(valueType, propertyInfo.PropertyType);
            var assign = Expression.Assign(Expression.PropertyOrField(convertedEntity, propertyName), convertedValue);

            return (Action<object, object>)Expression.Lambda(typeof(Action<object, object>), assign, entityType, valueType).Compile();
        }

        public static Func<object,object> CreateGetterDelegate(Type type, string propertyName)
        {
            // entity=> {return (object)((type)entity).property}
            
            var entityType = Expression.Parameter(typeof(object), "obj");
            var convertedEntity = Expression.Convert(entityType, type);
            var property= Expression.PropertyOrField(convertedEntity, propertyName);
            // Boxes value-type properties so that every property type fits the object return.
            var convertedProperty = Expression.Convert(property, typeof(object));
            return (Func<object,object>)Expression.Lambda(typeof(Func<object,object>), convertedProperty, entityType).Compile();
        }

    }
}
