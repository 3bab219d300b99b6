/*
 * Gives new elements keys so that they reuse the keys of old elements. First, each active old
 * element claims the first new element its value comparer calls equal, and that new element takes
 * the old key. Then each new element still unmatched takes the first key, drawn from old and new
 * keys together, that is not yet in result. Changed keys from the first pass and all assignments
 * from the second pass go into the returned map.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daldenor.Jalsanor.Tools.ScheduleHarmonization
{
    public static class Harmonizer
    {
        public static HarmonizationOutput<TKey> Harmonize<TKey, TValue>(HarmonizationInput<TKey, TValue> input)
        {
            var result = new Dictionary<TKey, TValue>(input.KeyComparer);
            var remapping = new Dictionary<TKey, TKey>();

            var oldElements = input.OldElements.ToDictionary(x => input.GetKey(x), input.KeyComparer);
            // When NewElements is null this is null, the two passes are skipped, and the map comes
            // back empty.
            var newElements = input.NewElements?.ToDictionary(x => input.GetKey(x), input.KeyComparer);

            if (oldElements != null && newElements != null)
            {
                foreach (var oldElement in oldElements)
                {
                    if (input.IsElementActive(oldElement.Value))
                    {
                        // Matching is by value, not by key. Claimed elements are removed from
                        // newElements, so two equal old elements claim different new ones.
                        var activeElements = newElements
                            .Where(x => input.ValueComparer.Equals(oldElement.Value, x.Value))
                            .ToList();

                        if (activeElements.Count > 0)
                        {
                            // The first match in enumeration order is taken; any further matches
                            // stay for later old elements or the second pass.
                            var activeElement = activeElements[0];
                            if (!input.KeyComparer.Equals(oldElement.Key, activeElement.Key))
                            {
                                remapping[activeElement.Key] = oldElement.Key;
                            }

                            result[oldElement.Key] = activeElement.Value;
                            newElements.Remove(activeElement.Key);
                        }
                    }
                }

                // Inactive old elements claim nothing in the first pass, so their keys stay free
                // here.
                foreach (var newElement in newElements)
                {
                    // Free keys are recomputed for each element: old keys, then new keys not among
                    // them, minus keys already in result. For example, old {1:a, 2:b} with 2
                    // inactive and new {5:a, 3:c}: 5 takes 1, then 3 takes 2, giving 5→1 and 3→2.
                    var freeKeys = oldElements
                        .Select(x => x.Key)
                        .Union(input.NewElements.Select(input.GetKey), input.KeyComparer)
                        .Where(x => !result.ContainsKey(x))
                        .ToList();

                    if (freeKeys.Count > 0)
                    {
                        var freeKey = freeKeys[0];
                        result[freeKey] = newElement.Value;
                        remapping[newElement.Key] = freeKey;
                    }
                }
            }

            return new HarmonizationOutput<TKey>(remapping);
        }
    }
}
