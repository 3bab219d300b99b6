/*
 * Lets typed XML converters be stored and called through the non-generic ICustomXElementConverter,
 * as XElementSerializer does for its registered and constructed converters. The explicit members
 * cast the incoming object to T and box the result. ConvertStraight writes into a given element,
 * and ConvertBackward builds a new object from one.
 */
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Абстрактный базовый класс для конвертеров в сериализацию объекта
	/// </summary>
	public abstract class CustomXElementConverterBase<T> : ICustomXElementConverter<T>, ICustomXElementConverter
	{
		public abstract void ConvertStraight(T obj, XElement element, IXElementSerializer serializer);

		public abstract T ConvertBackward(XElement element, IXElementSerializer serializer);

		void ICustomXElementConverter.ConvertStraight(object obj, XElement element, IXElementSerializer serializer)
		{
			ConvertStraight((T)obj, element, serializer);
		}

		object ICustomXElementConverter.ConvertBackward(XElement element, IXElementSerializer serializer)
		{
			return ConvertBackward(element, serializer);
		}
	}
}
