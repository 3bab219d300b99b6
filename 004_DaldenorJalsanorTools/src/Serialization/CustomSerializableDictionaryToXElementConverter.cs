/*
 * Converts a SerializableDictionary to and from an XElement, writing each entry as an Item child.
 * A key or value whose type converts to a string is stored as an attribute; any other is stored as
 * a child element through the serializer passed in. ConvertBackward reads each part from the
 * attribute first, then from the element.
 */
using System.Linq;
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию словаря
	/// </summary>
	public class CustomSerializableDictionaryToXElementConverter<TKey, TValue> : CustomXElementConverterBase<SerializableDictionary<TKey, TValue>>
	{
		private const string Item = "Item";
		private const string Key = "Key";
		private const string Val = "Val";

		public override void ConvertStraight(SerializableDictionary<TKey, TValue> dict, XElement element, IXElementSerializer serializer)
		{
			// A null value is left out, as ConvertBackward skips it anyway.
			foreach (var kvp in dict.Where(x => x.Value != null))
			{
				var item = new XElement(Item);

				AddPart(kvp.Key, Key, item, serializer);
				AddPart(kvp.Value, Val, item, serializer);
				element.Add(item);
			}
		}

		public override SerializableDictionary<TKey, TValue> ConvertBackward(XElement element, IXElementSerializer serializer)
		{
			var dictionary = new SerializableDictionary<TKey, TValue>();

			foreach (var xItem in element.Elements(Item))
			{
				var key = ParseTKeyPart(xItem, serializer, Key);
				var value = ParseTValuePart(xItem, serializer, Val);

				// An Item that lacks either part, or whose part converts to null, is dropped, as
				// are null values skipped on write.
				if (key != null && value != null)
				{
					dictionary[(TKey) key] = (TValue) value;
				}
			}

			return dictionary;
		}

		/// <summary>
		/// T is TKey or TValue, so the choice between attribute and element depends on the declared
		/// type, not on the runtime one.
		/// </summary>
		private static void AddPart<T>(T obj, string part, XElement target, IXElementSerializer serializer)
		{
			if (XElementSerializer.IsObjectConvertibleToString(typeof(T)))
			{
				target.Add(new XAttribute(part, XElementSerializer.ConvertObjectToString(obj)));
			}
			else
			{
				var element = new XElement(part);
				// Type info is written only when the runtime type differs from the declared one,
				// so Deserialize can rebuild a derived type from the x:Type attribute.
				serializer.Serialize(obj, element, typeof(T) != obj.GetType());
				target.Add(element);
			}
		}

		/// <summary>
		/// Mirrors ParseTKeyPart for TValue and returns null when neither an attribute nor an
		/// element carries the part.
		/// </summary>
		private static object ParseTValuePart(XElement item, IXElementSerializer serializer, string part)
		{
			object value = null;

			var valueAttribute = item.Attribute(part);

			if (valueAttribute != null)
			{
				value = XElementSerializer.ConvertStringToObject(valueAttribute.Value, typeof(TValue));
			}
			else
			{
				var valueElement = item.Element(part);

				if (valueElement != null)
				{
					value = serializer.Deserialize(valueElement, typeof(TValue));
				}
			}
			return value;
		}

		private static object ParseTKeyPart(XElement item, IXElementSerializer serializer, string part)
		{
			object key = null;

			var keyAttribute = item.Attribute(part);

			if (keyAttribute != null)
			{
				key = XElementSerializer.ConvertStringToObject(keyAttribute.Value, typeof(TKey));
			}
			else
			{
				var keyElement = item.Element(part);

				if (keyElement != null)
				{
					key = serializer.Deserialize(keyElement, typeof(TKey));
				}
			}
			return key;
		}
	}
}
