/*
 * Straight turns a value into text and Backward reads it back, untyped and typed.
 */
namespace Daldenor.Jalsanor.Tools.Serialization
{
	public interface ICustomStringConverter
	{
		string ConvertStraight(object obj);

		object ConvertBackward(string str);
	}

	public interface ICustomStringConverter<T>
	{
		string ConvertStraight(T obj);

		T ConvertBackward(string str);
	}
}
