/*
 * Carries the inputs for Harmonizer.Harmonize: old and new element lists, key and value comparers,
 * a key reader, and a test for whether an old element is active. Keys must be unique within each
 * list, because Harmonize builds dictionaries from them. NewElements may be null, which yields an
 * empty mapping.
 */
using System;
using System.Collections.Generic;

namespace Daldenor.Jalsanor.Tools.ScheduleHarmonization
{
    public class HarmonizationInput<TKey, TValue>
    {
        public HarmonizationInput(List<TValue> oldElements, List<TValue> newElements, IEqualityComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer, Func<TValue, TKey> getKey, Func<TValue, bool> isElementActive)
        {
            OldElements = oldElements;
            NewElements = newElements;
            KeyComparer = keyComparer;
            ValueComparer = valueComparer;
            GetKey = getKey;
            IsElementActive = isElementActive;
        }

        public List<TValue> OldElements { get; set; }
        public List<TValue> NewElements { get; set; }
        public IEqualityComparer<TKey> KeyComparer { get; set; }
        public IEqualityComparer<TValue> ValueComparer { get; set; }
        public Func<TValue, TKey> GetKey { get; set; }
        public Func<TValue, bool> IsElementActive { get; set; }
    }
}
