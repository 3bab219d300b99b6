/*
 * The round-trip "o" format keeps every tick and the Kind, and RoundtripKind parsing restores that
 * Kind, so a Utc value reads back as Utc.
 */
using System;
using System.Globalization;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Конвертер в сериализацию типа DateTime
	/// </summary>
	public class CustomDateTimeToStringConverter : CustomStringConverterBase<DateTime>
	{
		public override string ConvertStraight(DateTime source)
		{
			return source.ToString("o", CultureInfo.InvariantCulture);
		}

		public override DateTime ConvertBackward(string target)
		{
			return DateTime.Parse(target, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}
	}
}
