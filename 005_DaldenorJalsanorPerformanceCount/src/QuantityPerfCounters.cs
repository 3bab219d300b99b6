/*
 * Publishes one absolute quantity as a NumberOfItems64 counter in the multi-instance category
 * VN9.Quantity. SetValue overwrites the value and Increment adjusts it, so both can be mixed, and
 * a negative argument to Increment lowers the value. The object is built with an instance name, or
 * parameterless and then initialized once through the COM interface. Every call does nothing when
 * counters are disabled for the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    /// <summary>
    /// Интерфейс ипостаси ликвидного ( но никак не ликвидного, и вообще стремного) Счетчика Производительности
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQuantityPerfCounters
    {
        bool IsEnable();
        void Initialize([MarshalAs(UnmanagedType.BStr)]string instanceName);

        void SetValue(Int64 quantity);
        void Increment(Int64 quantity = 1);
    }
    /// <summary>
    /// Реализация ликвидного ( но никак не ликвидного, и вообще стремного) Счетчика Производительности
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IQuantityPerfCounters))]
    [ClassInterface(ClassInterfaceType.None)]
    public class QuantityPerfCounters : IQuantityPerfCounters
    {
        #region Типы

        /// <summary>
        /// Типы счетчиков
        /// </summary>
        private enum Counters
        {
            Quantity = 0,
        }

        #endregion

        #region Поля

        const String CategoryName = "VN9.Quantity";
        const String CategoryHelp = "Счетчики значения; v 1.0";

        PerfCountersList _countersList;

        readonly List<PerfCounterDescription> _countersDescs = new List<PerfCounterDescription>
        {
            new PerfCounterDescription("Quantity", PerformanceCounterType.NumberOfItems64, "Количество"),
        };

        #endregion

        public QuantityPerfCounters(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        public QuantityPerfCounters()
        {
        }

        public void SetValue(Int64 quantity)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // Setting RawValue replaces the current value outright, for example 7 becomes the
            // shown value whatever it was before.
            _countersList[(Int32)Counters.Quantity].RawValue = quantity;
        }

        public void Increment(Int64 quantity = 1)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // Both branches change the value by quantity. Exactly 1 uses Increment, and any other
            // value, including 0 and negatives, uses IncrementBy.
            if (quantity == 1)
                _countersList[(Int32)Counters.Quantity].Increment();
            else
                _countersList[(Int32)Counters.Quantity].IncrementBy(quantity);
        }

        #region Implementation of IQuantityPerfCounters

        bool IQuantityPerfCounters.IsEnable()
        {
            return PerfCountersList.IsPerfCountersEnable;
        }

        void IQuantityPerfCounters.Initialize(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // Initialize works at most once per object, so a second call, or a call on an object
            // built with a name, throws.
            if (_countersList != null)
                throw new InvalidOperationException();

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        #endregion

    }
}
