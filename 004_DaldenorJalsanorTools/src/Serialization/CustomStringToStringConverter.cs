/*
 * Passes strings through unchanged both ways, so string takes the same registered-converter path
 * in XElementSerializer as the other listed types.
 */
namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию строки
	/// </summary>
	public class CustomStringToStringConverter : CustomStringConverterBase<string>
	{
		public override string ConvertStraight(string source)
		{
			return source;
		}

		public override string ConvertBackward(string target)
		{
			return target;
		}
	}
}
