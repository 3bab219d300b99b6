/*
 * Abstracts one performance counter, so callers can use either a real PerformanceCounter wrapper
 * or a substitute that does nothing, through the same members.
 */
using System.Diagnostics;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    /// <summary>
    /// Счетчик производительности
    /// </summary>
    public interface IPerfCounter
    {
        string CategoryName { get; }
        string CounterName  { get; }
        string InstanceName { get; }

        PerformanceCounterType CounterType { get; }

        long RawValue { get; set; }

        long Increment();
        long Decrement();
        long IncrementBy(long value);
        float NextValue();
    }
}
