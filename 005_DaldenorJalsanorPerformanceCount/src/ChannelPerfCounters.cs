/*
 * Publishes a communication channel's traffic to Windows performance counters through COM, using
 * four counters of one PerfCountersList in the multi-instance category VN9.Channel. An object is
 * built either with an instance name, or parameterless and then set up with one Initialize call.
 * Each DataWasSentOrReceived call feeds an event rate, a byte rate and an average portion size.
 * Every recording method first checks the process-wide enable flag and does nothing when it is
 * off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IChannelPerfCounters
    {
        bool IsEnable();
        void Initialize([MarshalAs(UnmanagedType.BStr)]string instanceName);

        void DataWasSentOrReceived(Int64 dataSize);
    }
    /// <summary>
    /// Імплементація ліченильників на коммуникаційних пристроях
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IChannelPerfCounters))]
    [ClassInterface(ClassInterfaceType.None)]
    public class ChannelPerfCounters : IChannelPerfCounters
    {
        #region Типы

        /// <summary>
        /// Типы счетчиков
        /// </summary>
        private enum Counters
        {
            /// <summary>
            /// Values are indexes into _countersDescs and so into the counter list, so the two
            /// orders must match.
            /// </summary>
            Frequency       = 0,
            DataFrequency   = 1,
            DataSize        = 2,
            /// <summary>
            /// DataSizeBase is the AverageBase denominator for DataSize, and Windows pairs an
            /// average counter with the base that directly follows it in the creation list.
            /// </summary>
            DataSizeBase    = 3
        }       

        #endregion

        #region Поля

        const String CategoryName = "VN9.Channel";
        /// <summary>
        /// CheckAndCreatePerfCategory compares this text with the installed category's help, so
        /// editing it deletes and recreates the category on the next construction.
        /// </summary>
        const String CategoryHelp = "Счетчики коммуникационных каналов; v 1.5";

        PerfCountersList _countersList;

        readonly List<PerfCounterDescription> _countersDescs = new List<PerfCounterDescription>
        {
            new PerfCounterDescription("Frequency",     PerformanceCounterType.RateOfCountsPerSecond32,     "Скорость поступления или отправки"),
            new PerfCounterDescription("DataFrequency", PerformanceCounterType.RateOfCountsPerSecond32,     "Размер поступивших или отправленных данных в секунду"),
            new PerfCounterDescription("DataSize",      PerformanceCounterType.AverageCount64,              "Средний размер поступивших или отправленных порций данных"),
            new PerfCounterDescription("DataSizeBase",  PerformanceCounterType.AverageBase,                 "")
        };

        #endregion

        #region Инициализация

        public ChannelPerfCounters(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        public ChannelPerfCounters()
        {
        }

        public void DataWasSentOrReceived(Int64 dataSize)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList[(Int32)Counters.Frequency].Increment();
            _countersList[(Int32)Counters.DataFrequency].IncrementBy(dataSize);
            // Example: two calls with 100 and 300 bytes add 400 to DataSize and 2 to DataSizeBase,
            // so the average shown for that interval is 400 / 2 = 200 bytes per portion.
            _countersList[(Int32)Counters.DataSize].IncrementBy(dataSize);
            _countersList[(Int32)Counters.DataSizeBase].Increment();
        }

        #region implementation of IChannelPerfCounters

        bool IChannelPerfCounters.IsEnable()
        {
            return PerfCountersList.IsPerfCountersEnable;
        }

        void IChannelPerfCounters.Initialize(string instanceName)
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
