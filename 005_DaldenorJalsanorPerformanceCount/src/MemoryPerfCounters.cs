/*
 * Tracks memory allocation with four counters in the multi-instance category VN9.Memory: live
 * blocks, live bytes, and the allocation and release rates. AllocMemory adds to the two totals and
 * FreeMemory subtracts the same amounts. The totals stay correct only when every free matches an
 * earlier allocation with the same block size and count. The object is built with an instance
 * name, or parameterless and then initialized once through the COM interface. All recording is
 * skipped when counters are disabled for the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMemoryPerfCounters
    {
        bool IsEnable();
        void Initialize([MarshalAs(UnmanagedType.BStr)]string instanceName);

        /// <summary>
        /// Учитывает факт выделения памяти для блоков разммером blockSize в кол-ве blockCount
        /// В счетчики грузит blockCount, blockSize*blockCount, (положительное), blockCount
        /// </summary>
        void AllocMemory(Int64 blockSize, Int64 blockCount);

        /// <summary>
        /// Учитывает факт освобождения памяти для блоков разммером blockSize в кол-ве blockCount
        /// В счетчики грузит blockCount, blockSize*blockCount (отрицательное), blockCount
        /// </summary>
        void FreeMemory(Int64 blockSize, Int64 blockCount);
    }
    /// <summary>
    /// Імплементація ліченильників памяти
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IMemoryPerfCounters))]
    [ClassInterface(ClassInterfaceType.None)]
    public class MemoryPerfCounters : IMemoryPerfCounters
    {
        #region Типы

        /// <summary>
        /// Типы счетчиков
        /// </summary>
        private enum Counters
        {
            AllocBlocks    = 0,
            AllocMemory    = 1,
            AllocFrequency = 2,
            FreeFrequency  = 3,
        }       

        #endregion

        #region Поля

        const String CategoryName = "VN9.Memory";
        const String CategoryHelp = "Счетчики выделения памяти; v 1.0";

        PerfCountersList _countersList;

        readonly List<PerfCounterDescription> _countersDescs = new List<PerfCounterDescription>
        {
            new PerfCounterDescription("AllocBlocks",    PerformanceCounterType.NumberOfItems64,             "Количество выделенных блоков памяти"),
            new PerfCounterDescription("AllocMemory",    PerformanceCounterType.NumberOfItems64,             "Количество выделеной памяти"),
            new PerfCounterDescription("AllocFrequency", PerformanceCounterType.RateOfCountsPerSecond32,     "Частота выделения блоков"),
            new PerfCounterDescription("FreeFrequency",  PerformanceCounterType.RateOfCountsPerSecond32,     "Частота освобождения блоков"),
        };

        #endregion

        #region Инициализация

        public MemoryPerfCounters(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        public MemoryPerfCounters()
        {
        }

        /// <summary>
        /// blockCount defaults to 1 only for .NET callers, because the COM interface has no
        /// default. Example: blockSize 64 and blockCount 10 add 10 to AllocBlocks, 640 to
        /// AllocMemory and 10 to the allocation rate.
        /// </summary>
        public void AllocMemory(Int64 blockSize, Int64 blockCount = 1)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList[(Int32)Counters.AllocBlocks].IncrementBy(blockCount);
            _countersList[(Int32)Counters.AllocMemory].IncrementBy(blockSize * blockCount);
            _countersList[(Int32)Counters.AllocFrequency].IncrementBy(blockCount);
        }

        public void FreeMemory(Int64 blockSize, Int64 blockCount = 1)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // The totals receive negative increments to undo the matching allocation, while
            // FreeFrequency gets the positive count because it is a rate of releases. Freeing 64 x
            // 10 after the example above brings AllocBlocks and AllocMemory down by 10 and 640.
            _countersList[(Int32)Counters.AllocBlocks].IncrementBy(-blockCount);
            _countersList[(Int32)Counters.AllocMemory].IncrementBy(-blockSize * blockCount);
            _countersList[(Int32)Counters.FreeFrequency].IncrementBy(blockCount);
        }

        #region Implementation of IMemoryPerfCounters

        bool IMemoryPerfCounters.IsEnable()
        {
            return PerfCountersList.IsPerfCountersEnable;
        }

        void IMemoryPerfCounters.Initialize(string instanceName)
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

        #endregion
    }
}
