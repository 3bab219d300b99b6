/*
 * Maps the key of each new element to the key it takes after harmonizing; a new element matched to
 * an old element with the same key has no entry.
 */
using System.Collections.Generic;

namespace Daldenor.Jalsanor.Tools.ScheduleHarmonization
{
    public class HarmonizationOutput<TKey>
    {
        public HarmonizationOutput(Dictionary<TKey, TKey> newIdToHarmonizedId)
        {
            NewIdToHarmonizedId = newIdToHarmonizedId;
        }

        public Dictionary<TKey, TKey> NewIdToHarmonizedId { get; set; }
    }
}
