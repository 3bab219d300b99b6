/*
 * Counts how often an action happens, as one per-second rate counter in the multi-instance
 * category VN9.Frequency held in a PerfCountersList. The object is built with an instance name, or
 * parameterless and then set up once with Initialize. Step records one event and StepBy records
 * any number of them. Both do nothing when counters are disabled for the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFrequencyPerfCounters
    {
        bool IsEnable();
        void Initialize([MarshalAs(UnmanagedType.BStr)]string instanceName);

        void Step();
    }

    /// <summary>
    /// Частота действия
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IFrequencyPerfCounters))]
    [ClassInterface(ClassInterfaceType.None)]
    public class FrequencyPerfCounters : IFrequencyPerfCounters
    {
        private enum Counters
        {
            Frequency = 0,
        }

        const String CategoryName = "VN9.Frequency";
        const String CategoryHelp = "Счетчики частотности различных действий; v 1.0";

        PerfCountersList _countersList;

        readonly List<PerfCounterDescription> _countersDescs = new List<PerfCounterDescription>
        {
            new PerfCounterDescription("Frequency", PerformanceCounterType.RateOfCountsPerSecond32, "Частота действия"),
        };

        public FrequencyPerfCounters(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        public FrequencyPerfCounters()
        {
        }

        public void Step()
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList[(Int32)Counters.Frequency].Increment();
        }

        /// <summary>
        /// StepBy is not on the COM interface, so only .NET callers can reach it; StepBy(5) adds
        /// five events to the current per-second rate.
        /// </summary>
        public void StepBy(long val)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList[(Int32)Counters.Frequency].IncrementBy(val);
        }

        #region implementation of IFrequencyPerfCounters

        bool IFrequencyPerfCounters.IsEnable()
        {
            return PerfCountersList.IsPerfCountersEnable;
        }

        void IFrequencyPerfCounters.Initialize(string instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // A second Initialize, or one on an object built with a name, throws because the list
            // already exists.
            if (_countersList != null)
                throw new InvalidOperationException();

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        #endregion
    }
}
