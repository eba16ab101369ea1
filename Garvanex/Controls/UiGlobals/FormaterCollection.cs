using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Garvanex.Controls.UiGlobals
{
    /// <summary>The formatters of the product's texts: pass one to string.Format or FormatWith.</summary>
    public static class FormaterCollection
    {
        /// <summary>An enum value as its Display attribute names it (from its resource when it has one), else its name.</summary>
        public static readonly IFormatProvider EnumDisplayNameFormatter = new Formatter((format, value) =>
        {
            var field = value is Enum ? value.GetType().GetField(value.ToString()) : null;
            var display = field == null ? null : (DisplayAttribute)Attribute.GetCustomAttribute(field, typeof(DisplayAttribute));
            return display?.GetName() ?? Convert.ToString(value, CultureInfo.CurrentCulture);
        });

        /// <summary>A byte count in binary units: 512 B, 1.5 KB, 2.25 GB.</summary>
        public static readonly IFormatProvider BinaryBytesFormatter = new Formatter((format, value) =>
        {
            var size = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var units = new[] { "B", "KB", "MB", "GB", "TB" };
            var unit = 0;
            for (; Math.Abs(size) >= 1024 && unit < units.Length - 1; unit++)
                size /= 1024;
            return unit == 0 ? string.Format(CultureInfo.CurrentCulture, "{0} B", size) : string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1}", size, units[unit]);
        });

        private sealed class Formatter : IFormatProvider, ICustomFormatter
        {
            private readonly Func<string, object, string> _format;

            public Formatter(Func<string, object, string> format)
            {
                _format = format;
            }

            public object GetFormat(Type formatType)
            {
                return formatType == typeof(ICustomFormatter) ? this : null;
            }

            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                return arg == null ? string.Empty : _format(format, arg);
            }
        }
    }
}
