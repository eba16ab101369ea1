using System;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;

namespace Garvanex.Infrastructure.Utililities
{
    public static class ReflectionHelpers
    {
        /// <summary>The folder the assembly was loaded from.</summary>
        public static string GetDirectoryName(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>The name of the property the expression reads: GetPropertyName&lt;Item, bool&gt;(x =&gt; x.IsChecked) is "IsChecked".</summary>
        public static string GetPropertyName<T, TValue>(Expression<Func<T, TValue>> property)
        {
            return GetMember(property).Name;
        }

        /// <summary>The member the expression reads, also through a conversion (x =&gt; (object)x.Count gives Count).</summary>
        internal static MemberInfo GetMember(LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return ((MemberExpression)body).Member;
        }
    }
}
