using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldenor.Jalsanor.Tools.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// A copy of the sequence as a list; null gives an empty list.
        /// </summary>
        public static List<T> ToListSafe<T>(this IEnumerable<T> source)
        {
            return source?.ToList() ?? new List<T>();
        }
    }
}
