/*
 * Adds XmlWriter helpers that write float and Guid attributes as text, and XmlReader helpers that
 * read attributes back as typed values. Each typed reader throws an XmlException naming the
 * attribute when it is missing or does not parse, because TryParse fails on the null that
 * GetAttribute returns for an absent attribute.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Daldenor.Jalsanor.Tools
{
	public static class XmlReaderWriterExtensions
	{
		public static void WriteAttributeString(this XmlWriter writer, string attributeName, float data)
		{
			// The round-trip format with invariant culture lets ReadAttributeAsFloat, which also
			// parses with invariant culture, restore the exact value.
			writer.WriteAttributeString(attributeName, data.ToString("R", CultureInfo.InvariantCulture));
		}

		public static void WriteAttributeString(this XmlWriter writer, string attributeName, Guid data)
		{
			writer.WriteAttributeString(attributeName, data.ToString());
		}

		public static float ReadAttributeAsFloat(this XmlReader reader, string attributeName)
		{
			float f;
			if (!float.TryParse(reader.GetAttribute(attributeName), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				throw new XmlException($"Can not parse '{attributeName}' attribute");
			}
			return f;
		}

		public static Guid ReadAttributeAsGuid(this XmlReader reader, string attributeName)
		{
			Guid guid;
			if (!Guid.TryParse(reader.GetAttribute(attributeName), out guid))
			{
				throw new XmlException($"Can not parse '{attributeName}' attribute");
			}
			return guid;
		}

		public static byte ReadAttributeAsByte(this XmlReader reader, string attributeName)
		{
			byte b;
			// Parsed with the current culture, unlike the float reader.
			if (!byte.TryParse(reader.GetAttribute(attributeName), out b))
			{
				throw new XmlException($"Can not parse '{attributeName}' attribute");
			}
			return b;
		}

        public static int ReadAttributeAsInt(this XmlReader reader, string attributeName)
        {
            int n;
            // Parsed with the current culture, like the byte reader.
            if (!int.TryParse(reader.GetAttribute(attributeName), out n))
            {
                throw new XmlException($"Can not parse '{attributeName}' attribute");
            }
            return n;
        }

		public static string ReadAttributeAsString(this XmlReader reader, string attributeName)
		{
			// Returns null for a missing attribute instead of throwing as the typed readers do.
			return reader.GetAttribute(attributeName);
		}
	}
}
