/*
 * Writes the bytes as one Base64 text with no line breaks, so {1, 2, 3} becomes AQID; reading
 * throws FormatException on text that is not valid Base64.
 */
using System;
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию массива байт (Base64)
	/// </summary>
	public class CustomByteArrayToXElementConverter : CustomXElementConverterBase<byte[]>
	{
		public override void ConvertStraight(byte[] obj, XElement element, IXElementSerializer serializer)
		{
			element.Value = Convert.ToBase64String(obj, Base64FormattingOptions.None);
		}

		public override byte[] ConvertBackward(XElement element, IXElementSerializer serializer)
		{
			return Convert.FromBase64String(element.Value);
		}
	}
}
