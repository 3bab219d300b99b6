using System;
using System.Linq;
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    public static class EnumHelper
    {
        /// <summary>
        /// The attribute declared on the enum member, or null when the member has none.
        /// </summary>
        public static TAttribute GetAttribute<TAttribute, TEnum>(TEnum value) where TAttribute : Attribute
        {
            var field = typeof(TEnum).GetField(value.ToString());
            return field?.GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
        }
    }
}
