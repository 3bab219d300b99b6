/*
 * Serialize makes or fills an element, optionally with type info; Deserialize builds an object, of
 * a stated type if given, or fills an existing one.
 */
using System;
using System.Xml.Linq;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	public interface IXElementSerializer
	{
		object Deserialize(XElement element, Type clrType);

		void Deserialize(XElement serialized, object target);

		object Deserialize(XElement element);

		XElement Serialize(object obj);

		void Serialize(object obj, XElement target, bool includeTypeInfo = true);
	}
}
