/*
 * Writes the lower-case hyphenated D form; Guid.Parse reads it and other standard forms, throwing
 * FormatException otherwise.
 */
using System;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию типа Guid
	/// </summary>
	public class CustomGuidToStringConverter : CustomStringConverterBase<Guid>
	{
		public override string ConvertStraight(Guid source)
		{
			return source.ToString("D");
		}

		public override Guid ConvertBackward(string target)
		{
			return Guid.Parse(target);
		}
	}
}
