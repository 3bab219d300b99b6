/*
 * Counts open channels per channel type in the multi-instance category VN9.QueuesController, with
 * a separate total over all types. Each Increment or Decrement changes one type's counter and the
 * total together, so paired calls keep them consistent. This class is not COM-visible and has no
 * parameterless constructor, so its list is set only in the constructor. Every call does nothing
 * when counters are disabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    public class QueueTypesPerfCounters
    {
        #region Типы

        /// <summary>
        /// Типы счетчиков
        /// </summary>
        private enum Counters
        {
            /// <summary>
            /// Callers pass these values as plain integers: 0 to 5 select a type counter, and All
            /// is only ever updated alongside one of them.
            /// </summary>
            IntegralChannels  = 0,
            InterprocSenders  = 1,
            InterprocReceivers = 2,
            TcpSenders       = 3,
            TcpReceivers     = 4,
            Others          = 5,
            All             = 6,
        }

        #endregion

        #region Поля

        const String CategoryName = "VN9.QueuesController";
        const String CategoryHelp = "Счетчики контроллера очередей; v 1.2";

        /// <summary>
        /// Stays null when counters are disabled, and each method returns before reading it in that
        /// case.
        /// </summary>
        readonly PerfCountersList _countersList;

        readonly List<PerfCounterDescription> _countersDescs = new List<PerfCounterDescription> 
        {
            new PerfCounterDescription("IntegralChannels",          PerformanceCounterType.NumberOfItems32,             "Кол-во каналов типа IntegralChannel"),
            new PerfCounterDescription("InterprocSenders",          PerformanceCounterType.NumberOfItems32,             "Кол-во каналов типа InterprocSender"),
            new PerfCounterDescription("InterprocReceivers",        PerformanceCounterType.NumberOfItems32,             "Кол-во каналов типа InterprocReceiver"),
            new PerfCounterDescription("TcpSenders",                PerformanceCounterType.NumberOfItems32,             "Кол-во каналов типа TcpSender"),
            new PerfCounterDescription("TcpReceivers",              PerformanceCounterType.NumberOfItems32,             "Кол-во каналов типа TcpReceiver"),
            new PerfCounterDescription("OtherChannels",             PerformanceCounterType.NumberOfItems32,             "Кол-во каналов типа OtherChannel"),
            new PerfCounterDescription("AllChannels",               PerformanceCounterType.NumberOfItems32,             "Кол-во каналов всех типов")
        };

        #endregion

        #region Инициализация

        public QueueTypesPerfCounters(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        public void Increment(Int32 queueType)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // Any type above Others, for example 9, is counted under Others. A negative type is
            // not clamped, so the indexer returns the null counter and only All changes.
            if(queueType > (Int32)Counters.Others)
                queueType = (Int32)Counters.Others;  

            _countersList[queueType].Increment();
            _countersList[(Int32)Counters.All].Increment();
        }

        public void Decrement(Int32 queueType)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            if (queueType > (Int32)Counters.Others)
                queueType = (Int32)Counters.Others;

            // Decrement uses the same folding as Increment, so calls with equal types return both
            // counters to their earlier values.
            _countersList[queueType].Decrement();
            _countersList[(Int32)Counters.All].Decrement();
        }
        #endregion
    }
}
