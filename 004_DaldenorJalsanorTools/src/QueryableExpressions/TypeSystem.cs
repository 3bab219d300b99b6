/*
 * Finds the element type of a sequence type by searching for the IEnumerable<X> that it
 * implements. A type that is not a sequence, or string, is returned unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Daldenor.Jalsanor.Tools.QueryableExpressions
{
    internal static class TypeSystem
    {
        internal static Type GetElementType(Type seqType)
        {
            // For example, List<int> and int[] give int, while string and int give themselves.
            Type ienum = FindIEnumerable(seqType);
            if (ienum != null)
            {
                return ienum.GetGenericArguments()[0];
            }
            return seqType;
        }
        private static Type FindIEnumerable(Type seqType)
        {
            // Returning null for string keeps it from being treated as a sequence of char.
            if (seqType == null || seqType == typeof(string))
            {
                return null;
            }
            if (seqType.IsArray)
            {
                return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
            }
            if (seqType.IsGenericType)
            {
                // Each type argument is tried in order. For Dictionary<K,V>, neither
                // IEnumerable<K> nor IEnumerable<V> fits, so the search falls through to the
                // interfaces and finds IEnumerable<KeyValuePair<K,V>>.
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    var enumerableType = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (enumerableType.IsAssignableFrom(seqType))
                    {
                        return enumerableType;
                    }
                }
            }

            // Interfaces are tried in the order reflection returns them, and the first match wins.
            var interfaces = seqType.GetInterfaces();
            if (interfaces.Length != 0)
            {
                foreach (var interfaceType in interfaces)
                {
                    var result = FindIEnumerable(interfaceType);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            // Base classes are searched up to, but not including, object.
            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return FindIEnumerable(seqType.BaseType);
            }

            return null;
        }
    }
}
