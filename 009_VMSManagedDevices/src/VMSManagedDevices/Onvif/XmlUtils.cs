/*
 * Helpers for device XML. They pretty-print a document, parse bool, float and int text leniently,
 * deserialize with XmlSerializer, and strip namespace prefixes from slash-separated paths. Parsing
 * helpers report bad input as null or false instead of throwing.
 */
namespace VMSManagedDevices.Onvif
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.Serialization;

	internal static class XmlUtils
	{

		public static string FormatXml(string xml)
		{
			if (string.IsNullOrWhiteSpace(xml))
				return xml;

			try
			{
				// Well-formed XML is re-indented; malformed text lands in the catch and is
				// returned unchanged.
				return XDocument.Parse(xml).ToString();
			}
			catch
			{
				return xml;
			}
		}

		public static string GetXmlDuration(this TimeSpan duration)
		{
			return XmlConvert.ToString(duration);
		}

		public static bool? ParseAsBool(string text)
		{
			if (bool.TryParse(text, out bool value))
				return value;

			// Integer text also counts as a boolean: "0" gives false, and any other value, such as
			// "2" or "-1", gives true.
			if (int.TryParse(text, out int intValue))
				return Convert.ToBoolean(intValue);

			return default;
		}

		public static float? ParseAsFloat(string text)
		{
			// Devices send XML numbers, so the decimal separator is a dot on every machine.
			if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
				return default;

			return value;
		}

		public static int? ParseAsInt(string text)
		{
			if (!int.TryParse(text, out int value))
				return default;

			return value;
		}

		public static bool TryParseAsBool(string text, out bool value)
		{
			if (bool.TryParse(text, out value))
				return true;

			if (int.TryParse(text, out int intValue))
			{
				value = Convert.ToBoolean(intValue);
				return true;
			}

			return false;
		}

		internal static T Deserialize<T>(XmlNode data, string defaultNamespace = null)
			where T : class, new()
		{
			if (data == null)
				return default;

			var serializer = new XmlSerializer(typeof(T), defaultNamespace);

			using (var reader = new XmlNodeReader(data))
				return (T)serializer.Deserialize(reader);
		}

		internal static T Deserialize<T>(string data)
			where T : class
		{
			if (data == null)
				return default;

			// The type's XmlType namespace, if it has one, becomes the default namespace, so
			// unprefixed elements still bind; otherwise null is passed.
			var namespaceValue = GetXmlTypeAttribute<T>()?.Namespace;
			var serializer = new XmlSerializer(typeof(T), namespaceValue);

			using (var reader = new StringReader(data))
				return (T)serializer.Deserialize(reader);
		}

		internal static XmlTypeAttribute GetXmlTypeAttribute(Type type)
		{
			// Inherited attributes are searched too, and the first match wins.
			return type.GetCustomAttributes(typeof(XmlTypeAttribute), true)
			           .Cast<XmlTypeAttribute>().FirstOrDefault();
		}

		internal static XmlTypeAttribute GetXmlTypeAttribute<T>()
		{
			return GetXmlTypeAttribute(typeof(T));
		}

		internal static string RemoveNsPrefix(string text)
		{
			// Removes a prefix at the start or after each slash, e.g. "tt:Foo/tt:Bar" becomes
			// "Foo/Bar"; segments without a colon stay as they are.
			return text == null
				       ? null
				       : Regex.Replace(text, @"(?<=\/|^)[^:\/]+:", "");
		}

	}

}
