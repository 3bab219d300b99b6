/*
 * Copies to and from a list around the list converter, so arrays and List<T> write identical Item
 * elements.
 */
using System.Linq;
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию массива, в том же виде, что и список
	/// </summary>
	public class CustomArrayToXElementConverter<T> : CustomXElementConverterBase<T[]>
	{
		private readonly CustomListToXElementConverter<T> _listConverter = new CustomListToXElementConverter<T>();

		public override void ConvertStraight(T[] array, XElement element, IXElementSerializer serializer)
		{
			// Null entries are dropped by the list converter, so they do not come back.
			_listConverter.ConvertStraight(array.ToList(), element, serializer);
		}

		public override T[] ConvertBackward(XElement element, IXElementSerializer serializer)
		{
			return _listConverter.ConvertBackward(element, serializer).ToArray();
		}
	}
}
