/*
 * Straight fills the given element from a value and Backward builds one from it; both get the
 * serializer for nested items, as the list converter uses it.
 */
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	public interface ICustomXElementConverter
	{
		void ConvertStraight(object obj, XElement element, IXElementSerializer serializer);

		object ConvertBackward(XElement element, IXElementSerializer serializer);
	}

	public interface ICustomXElementConverter<T>
	{
		void ConvertStraight(T obj, XElement element, IXElementSerializer serializer);

		T ConvertBackward(XElement element, IXElementSerializer serializer);
	}
}
