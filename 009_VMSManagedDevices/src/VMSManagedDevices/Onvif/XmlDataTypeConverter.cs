/*
 * Maps XML Schema type names to a small enum and turns value text into a boxed number or boolean
 * of the matching type. GetXmlDataType compares names case-insensitively: an empty name gives
 * None, and an unknown name gives Unsupported. Parse returns null when the text does not parse or
 * the type is Unsupported.
 */
namespace VMSManagedDevices.Onvif
{
	using System;

	internal class XmlDataTypeConverter
	{

		public enum XmlDataType
		{
			Unsupported = 0,
			None        = 1,
			Boolean     = 2,
			Integer     = 3,
			NonNegativeInteger = 4,
		}

		public XmlDataType GetXmlDataType(string typename)
		{
			if (string.IsNullOrEmpty(typename))
				return XmlDataType.None;

			if (string.Equals(typename, "boolean", StringComparison.OrdinalIgnoreCase))
				return XmlDataType.Boolean;

			if (string.Equals(typename, "integer", StringComparison.OrdinalIgnoreCase))
				return XmlDataType.Integer;

			if (string.Equals(typename, "nonNegativeInteger", StringComparison.OrdinalIgnoreCase))
				return XmlDataType.NonNegativeInteger;

			return XmlDataType.Unsupported;
		}

		public object Parse(string value, XmlDataType xmlDataType)
		{
			switch (xmlDataType)
			{

				// A missing type name is treated like boolean, so "true" gives a bool and "1"
				// falls back to a long 1 rather than true.
				case XmlDataType.None:
				case XmlDataType.Boolean:
					if (bool.TryParse(value, out var boolValue))
						return boolValue;

					// A failed parse yields a null long?, which boxes to a plain null.
					return long.TryParse(value, out var boolAsLongValue) ? boolAsLongValue : default(long?);

				case XmlDataType.Integer:
					return long.TryParse(value, out var longValue) ? longValue : default(long?);

				case XmlDataType.NonNegativeInteger:
					// ulong is used here, so "-1" fails and gives null.
					return ulong.TryParse(value, out var ulongValue) ? ulongValue : default(ulong?);

				default:
					return null;

			}
		}

		public static readonly XmlDataTypeConverter Default = new XmlDataTypeConverter();

	}

}
