using System;

namespace Garvanex.Shell.Helpers
{
    public static class ConversionHelpers
    {
        /// <summary>The server keeps its times in UTC; the UI shows local time.</summary>
        public static DateTime FromUiToServerTime(DateTime value)
        {
            return value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime();
        }

        public static DateTime FromServerToUiTime(DateTime value)
        {
            return value.Kind == DateTimeKind.Local ? value : DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>An HRESULT as a nullable value: null for success (0).</summary>
        public static int? ConvertToNullableResult(int hResult)
        {
            return hResult == 0 ? (int?)null : hResult;
        }
    }
}
