/*
 * Stores a TimeSpan as its tick count in invariant culture and parses that count back. For
 * example, one second is written as "10000000".
 */
using System;
using System.Globalization;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию типа TimeSpan
	/// </summary>
	public class CustomTimeSpanToStringConverter : CustomStringConverterBase<TimeSpan>
	{
		public override string ConvertStraight(TimeSpan source)
		{
			return Convert.ToString(source.Ticks, CultureInfo.InvariantCulture);
		}

		public override TimeSpan ConvertBackward(string target)
		{
			return new TimeSpan(Convert.ToInt64(target));
		}
	}
}
