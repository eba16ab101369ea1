using System.Collections.Generic;

namespace Garvanex.Infrastructure.Bindings
{
    public static class PropertyChangedNotifier
    {
        /// <summary>Sets the field to the value; returns whether it changed.</summary>
        public static bool SetField<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            return true;
        }
    }
}
