/*
 * Holds the name, counter type and help text of one counter. PerfCountersList uses it both to
 * create the category and to open each counter. ToString returns the name, so log messages show
 * it.
 */
using System.Diagnostics;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    /// <summary>
    /// Описание ліченька - имя/тип/описание
    /// </summary>
    internal class PerfCounterDescription
    {
        public PerfCounterDescription(string counterName, PerformanceCounterType counterType, string counterHelp)
        {
            CounterName = counterName;
            CounterType = counterType;
            CounterHelp = counterHelp;
        }

        public string CounterName { get; private set; }
        public PerformanceCounterType CounterType { get; private set; }
        public string CounterHelp { get; private set; }

        public override string ToString()
        {
            return CounterName;
        }
    }
}
