/*
 * Bridges typed string converters to the non-generic ICustomStringConverter: the explicit members
 * cast the object to T and box the result, so an object of another type fails the cast.
 */
namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Абстрактный базовый класс для конвертеров строк
	/// </summary>
	public abstract class CustomStringConverterBase<T> : ICustomStringConverter<T>, ICustomStringConverter
	{
		public abstract string ConvertStraight(T obj);

		public abstract T ConvertBackward(string str);

		string ICustomStringConverter.ConvertStraight(object obj)
		{
			return ConvertStraight((T)obj);
		}

		object ICustomStringConverter.ConvertBackward(string str)
		{
			return ConvertBackward(str);
		}
	}
}
