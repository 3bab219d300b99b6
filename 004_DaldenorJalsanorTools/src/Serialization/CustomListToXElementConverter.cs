/*
 * Both directions go through the serializer passed in; reading takes the Item children in document
 * order and casts each to T.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию списка: элемент Item на каждый элемент списка
	/// </summary>
	public class CustomListToXElementConverter<T> : CustomXElementConverterBase<List<T>>
	{
		private const string Item = "Item";

		public override void ConvertStraight(List<T> list, XElement element, IXElementSerializer serializer)
		{
			// Null items are skipped, so they do not come back.
			foreach (var obj in list.Where(x => x != null))
			{
				var item = new XElement(Item);
				// Type info is written only when the item's runtime type differs from T.
				serializer.Serialize(obj, item, typeof(T) != obj.GetType());
				element.Add(item);
			}
		}

		public override List<T> ConvertBackward(XElement element, IXElementSerializer serializer)
		{
			return element.Elements(Item).Select(x => (T)serializer.Deserialize(x, typeof(T))).ToList();
		}
	}
}
