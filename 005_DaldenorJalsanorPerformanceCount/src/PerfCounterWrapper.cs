/*
 * Adapts a writable PerformanceCounter to IPerfCounter, forwarding each call unchanged and keeping
 * the names it was opened with. An exception while opening reaches PerfCountersList, which then
 * puts the null counter in that slot.
 */
using System;
using System.Diagnostics;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    /// <summary>
    /// Обвязка для счетчика производительности (для встраивания Null-Object более высокого уровня и обработки ислючений)
    /// </summary>
    internal class PerfCounterWrapper : IPerfCounter
    {
        #region Привватные поля

        private readonly PerformanceCounter _counter;
        private const Int32 MaxNameLen = 125;

        #endregion

        public PerfCounterWrapper(PerfCounterDescription counterDesc, string categoryName, string instanceName)
        {
            CategoryName = categoryName;
            CounterName  = counterDesc.CounterName;
            // Slashes become vertical bars, and names longer than 125 characters are cut to their
            // first 125, so two long names sharing that prefix map to the same instance.
            InstanceName = instanceName.Replace("/", "|");
            CounterType  = counterDesc.CounterType;

            if (InstanceName.Length > MaxNameLen)
                InstanceName = InstanceName.Remove(MaxNameLen);

            // The false argument opens the counter writable, which the increment methods and the
            // RawValue setter require.
            _counter = new PerformanceCounter(CategoryName, CounterName, InstanceName, false);
        }

        #region Implementation of IPerfCounter

        public String CategoryName { get; private set; }
        public String CounterName  { get; private set; }
        public String InstanceName { get; private set; }

        public PerformanceCounterType CounterType { get; private set; }

        public long RawValue
        {
            get { return _counter.RawValue; }
            set { _counter.RawValue = value; }
        }

        public long Increment()
        {
            return _counter.Increment();
        }

        public long Decrement()
        {
            return _counter.Decrement();
        }

        public long IncrementBy(long value)
        {
            return _counter.IncrementBy(value);
        }

        public float NextValue()
        {
            return _counter.NextValue();
        }

        #endregion
    }
}
