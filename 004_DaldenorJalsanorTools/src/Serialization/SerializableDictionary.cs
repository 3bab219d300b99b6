using System.Collections.Generic;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// A dictionary that XElementSerializer writes through CustomSerializableDictionaryToXElementConverter.
	/// </summary>
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}
}
