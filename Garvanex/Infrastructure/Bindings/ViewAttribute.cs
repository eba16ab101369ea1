using System;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>Names the view that shows a step; it marks the values of a step kind enum.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ViewAttribute : Attribute
    {
        public ViewAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public Type ViewType { get; }

        /// <summary>The view type named on an enum value, or null when the value has no View attribute.</summary>
        public static Type GetViewType(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (ViewAttribute)GetCustomAttribute(field, typeof(ViewAttribute));
            return attribute?.ViewType;
        }
    }
}
