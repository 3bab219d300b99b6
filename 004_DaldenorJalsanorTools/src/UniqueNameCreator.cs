/*
 * Finds the first name or number not yet taken, probing with a caller's check or a set of used
 * values.
 */
using System;
using System.Collections.Generic;

namespace Daldenor.Jalsanor.Tools
{
    public static class UniqueNameCreator
    {
        /// <summary>
        /// A non-empty baseName is tried first and numbering then starts at 2; otherwise at 1.
        /// Never returns if every candidate exists.
        /// </summary>
        public static string GetName(string baseName, string nameFormat,
         Func<string, bool> isExistsFunction)
        {
            for (var i = 1; true; i++)
            {
                var nameToTry = i == 1 && !string.IsNullOrEmpty(baseName)
                    ? baseName
                    : string.Format(nameFormat, i);
                if (!isExistsFunction.Invoke(nameToTry))
                    return nameToTry;
            }
        }

        public static string GetName(string nameFormat, Func<string, bool> isExistsFunction)
        {
            return GetName(null, nameFormat, isExistsFunction);
        }

        /// <summary>
        /// Add both tests and reserves the number, so the set gains the result; a non-numeric start
        /// becomes 1.
        /// </summary>
        public static string GetFreeNumber(HashSet<string> allExistingNumbers, string startName = "1")
        {
            int result;
            if (!Int32.TryParse(startName, out result))
            {
                result = 1;
            }

            while (!allExistingNumbers.Add(result.ToString()))
            {
                result++;
            }

            return result.ToString();
        }
    }
}
