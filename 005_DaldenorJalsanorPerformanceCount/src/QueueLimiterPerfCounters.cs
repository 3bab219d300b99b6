/*
 * Tracks a bounded queue with three counters in the multi-instance category VN9.QueueLimiters: the
 * rate of enqueue attempts, the current queue length and a running count of skipped items. Enqueue
 * counts each attempt in the rate and then either lengthens the queue or counts a skip. Skip
 * counts a skip without an attempt, and Dequeue shortens the queue. QueueLen stays accurate only
 * if successful enqueues are matched by dequeues of the same total count. IsEnable and Initialize
 * are public methods, so they serve .NET callers as well as COM.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueueLimiterPerfCounters
    {
        bool IsEnable();
        void Initialize([MarshalAs(UnmanagedType.BStr)]string instanceName);

        void Enqueue(bool isSuccessEnque);
        void Skip();
        void Dequeue(Int64 count);
    }

    [ComVisible(true)]
    [ComDefaultInterface(typeof(IQueueLimiterPerfCounters))]
    [ClassInterface(ClassInterfaceType.None)]
    public class QueueLimiterPerfCounters : IQueueLimiterPerfCounters
    {
        #region Типы

        /// <summary>
        /// Типы счетчиков
        /// </summary>
        private enum Counters
        {
            InputFrequency = 0,
            QueueLen       = 1,
            Skiped         = 2
        }       

        #endregion

        #region Поля

        const String CategoryName = "VN9.QueueLimiters";
        const String CategoryHelp = "Счетчики очередей; v 1.1";

        PerfCountersList _countersList;

        readonly List<PerfCounterDescription> _countersDescs = new List<PerfCounterDescription>() 
        {
            new PerfCounterDescription("InputFrequency",    PerformanceCounterType.RateOfCountsPerSecond32,     "Частота добавления данных в очередь"),
            new PerfCounterDescription("QueueLen",          PerformanceCounterType.NumberOfItems32,             "Размер очереди"),
            new PerfCounterDescription("Skiped",            PerformanceCounterType.NumberOfItems32,             "Количество пропущеных блоков данных") 
        };

        #endregion

        #region Инициализация

        public QueueLimiterPerfCounters(String instanceName)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList = new PerfCountersList(CategoryName, CategoryHelp, instanceName, _countersDescs);
        }

        public QueueLimiterPerfCounters()
        {
        }

        /// <summary>
        /// Добавление в очередь с пропуском
        /// </summary>
        /// <param name="isSuccessEnque">Был ли успешный енкуй (false=пропуск)</param>
        public void Enqueue(bool isSuccessEnque = true)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList[(Int32)Counters.InputFrequency].Increment(); // Увеличиваем число добавлений в единицу времени

            // Example: three Enqueue(true) calls and one Enqueue(false) raise InputFrequency by 4,
            // QueueLen by 3 and Skiped by 1.
            if (isSuccessEnque)
                _countersList[(Int32)Counters.QueueLen].Increment();
            else
                _countersList[(Int32)Counters.Skiped].Increment();
        }

        /// <summary>
        /// Unlike Enqueue(false), Skip leaves InputFrequency unchanged, so the item is not counted
        /// as an enqueue attempt.
        /// </summary>
        public void Skip()
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            _countersList[(Int32) Counters.Skiped].Increment();
        }

        /// <summary>
        /// Выборка из очереди
        /// </summary>
        /// <param name="count">Кол-во выбранных</param>
        public void Dequeue(Int64 count = 1)
        {
            if (!PerfCountersList.IsPerfCountersEnable)
                return;

            // The count is applied as a negative increment, so Dequeue(2) after the three
            // successful enqueues above leaves QueueLen at 1.
            _countersList[(Int32)Counters.QueueLen].IncrementBy(-count);
        }

        #endregion

        #region Implementation of IQueueLimiterPerfCounters

        public bool IsEnable()
        {
            return PerfCountersList.IsPerfCountersEnable;
        }

        public void Initialize(String instanceName)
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
