/*
 * Measures a data-processing operation with six counters in the multi-instance category
 * VN9.Processing: operation rate, average duration in milliseconds, average data size and data
 * throughput, with each average paired with its base. Callers bracket each operation with
 * StartProcessing and then DataWasProcessed. Those two calls share a single Stopwatch, so
 * operations on one object must not overlap, because a second StartProcessing restarts the first
 * one's timing. IsEnable and Initialize are public methods here, so .NET callers can reach them
 * directly. Every call does nothing when counters are disabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProcessingPerfCounters
    {
        bool IsEnable();
        void Initialize([MarshalAs(UnmanagedType.BStr)]string instanceName);

        void StartProcessing();
        void DataWasProcessed(Int64 dataSize);
    }

    [ComVisible(true)]
    [ComDefaultInterface(typeof(IProcessingPerfCounters))]
    [ClassInterface(ClassInterfaceType.None)]
    public class ProcessingPerfCounters : IProcessingPerfCounters
    {
        #region Типы

        /// <summary>
        /// Типы счетчиков
        /// </summary>
        private enum Counters
        {
            /// <summary>
            /// Values index the description list, where each Base entry must directly follow its
            /// average counter.
            /// </summary>
            ProcessingFrequency = 0,
            Duration            = 1,
            DurationBase        = 2,
            DataSize            = 3,
            DataSizeBase        = 4,
            DataFrequency       = 5
        }

        #endregion

        #region Поля

        const String CategoryName = "VN9.Processing";
        const String CategoryHelp = "Счетчики процессов обработки данных; v 1.2";

        PerfCountersList _countersList;

        readonly List<PerfCounterDescription> _countersDescs = new List<PerfCounterDescription>
        {
            new PerfCounterDescription("ProcessingFrequency", PerformanceCounterType.RateOfCountsPerSecond32,  "Частота операций в сек"),
            new PerfCounterDescription("Duration",            PerformanceCounterType.AverageCount64,           "Средняя длительность выполнения операции"),
            new PerfCounterDescription("DurationBase",        PerformanceCounterType.AverageBase,              "Средняя длительность выполнения операции"),
            new PerfCounterDescription("DataSize",            PerformanceCounterType.AverageCount64,           "Средний размер обрабатываемых данных"),
            new PerfCounterDescription("DataSizeBase",        PerformanceCounterType.AverageBase,              "Средний размер обрабатываемых данных"),
            new PerfCounterDescription("DataFrequency",       PerformanceCounterType.RateOfCountsPerSecond32,  "Размер обрабатываемых данных в секунду"),
        };

        private readonly Stopwatch _watch = new Stopwatch();   // measures the time elapsed between calls of StartProcessing() and DataWasProcessed(...)

        #endregion

        #region Публичные методы/свойства

        public ProcessingPerfCounters(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        public ProcessingPerfCounters()
        {
        }

        /// <summary>
        /// Длительность обработки
        /// </summary>
        public Int64 ProcessingDuration
        {
            // Returns the last operation's time while the watch is stopped, or the running time
            // between the two calls. It stays 0 when counters are disabled, because the watch is
            // then never started.
            get { return _watch.ElapsedMilliseconds; }
        }

        #endregion

        #region implementation of IProcessingPerfCounters

        /// <summary>
        /// Подключены/неподключены счетчики
        /// </summary>
        public bool IsEnable()
        {
            return PerfCountersList.IsPerfCountersEnable;
        }

        /// <summary>
        /// Инициализация счетчиков
        /// </summary>
        public void Initialize(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;
            if (_countersList != null)
                throw new InvalidOperationException();

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        /// <summary>
        /// Начало обработки данных
        /// </summary>
        public void StartProcessing()
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // Restart resets and starts the watch, so any unfinished earlier measurement is
            // discarded.
            _watch.Restart();
        }

        /// <summary>
        /// Информирование о завершении обработки данных
        /// </summary>
        /// <param name="dataSize">Размер обработанных данных</param>
        public void DataWasProcessed(Int64 dataSize)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // Stopping fixes the elapsed time read below and by ProcessingDuration. Without a
            // preceding StartProcessing, the previous operation's time is added again, or 0 on a
            // new object.
            _watch.Stop();

            _countersList[(Int32)Counters.ProcessingFrequency].Increment();    // частота действий

            _countersList[(Int32)Counters.DataSize].IncrementBy(dataSize);      // средний размер операций
            _countersList[(Int32)Counters.DataSizeBase].Increment();
            _countersList[(Int32)Counters.DataFrequency].IncrementBy(dataSize); // размер сообщений в единицу времени
            
            // Example: operations of 30 ms and 50 ms add 80 to Duration and 2 to DurationBase, for
            // an average of 40 ms. Data of 1000 and 3000 bytes likewise averages 2000 in DataSize.
            _countersList[(Int32)Counters.Duration].IncrementBy(_watch.ElapsedMilliseconds);    // длительность обработки данных 
            _countersList[(Int32)Counters.DurationBase].Increment();
        }

        #endregion
    }
}
