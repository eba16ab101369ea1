using System;

namespace Garvanex.Infrastructure.Validation
{
    public static partial class ValidationHelpers
    {
        /// <summary>Whether the text is a GUID in any of its usual forms; surrounding white space is allowed.</summary>
        public static bool IsGuid(string value)
        {
            Guid guid;
            return value != null && Guid.TryParse(value.Trim(), out guid);
        }
    }
}
