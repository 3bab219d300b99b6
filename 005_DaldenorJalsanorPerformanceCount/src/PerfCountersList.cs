/*
 * Builds and holds, in description order, the counters of one category instance, so each wrapper
 * class can address a counter by a fixed integer index. A static constructor reads a debug
 * parameter once per process to decide whether counters are enabled at all. When they are, the
 * constructor ensures that the category exists with the expected help text, then opens one wrapper
 * per description. Any failure is logged and leaves the shared null counter in that slot. The
 * indexer also returns that null counter for any index that fails, so a lookup never throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using Daldenor.Jalsanor.JalsaNorParameters;

namespace Daldenor.Jalsanor.PerformanceCounters
{
    internal class PerfCountersList
    {
        private static readonly Logger Logger;
        private static readonly SafeNullPerfCounter SafeNullCounter;

        /// <summary>
        /// Set once for the process by the static constructor, and every public wrapper method
        /// checks it first.
        /// </summary>
        public static bool IsPerfCountersEnable { get; private set; }

        static PerfCountersList()
        {
            Logger = LogManager.GetLogger("PerfCounters");
            SafeNullCounter = new SafeNullPerfCounter();
            IsPerfCountersEnable = JalsaNorParams.GetDebugBoolParameter(DebugParams.IsPerfCountersEnable);
        }

        private readonly List<IPerfCounter> _counters = new List<IPerfCounter>();

        public PerfCountersList(string categoryName, string categoryHelp, string instanceName, IEnumerable<PerfCounterDescription> countersDescs)
        {
            // The sequence is materialized once because it is enumerated twice, for category
            // creation and for opening the counters.
            var countersDescriptionsList = countersDescs as IList<PerfCounterDescription> ?? countersDescs.ToList();

            if (!IsPerfCountersEnable)
            {
                // Even when disabled, the list gets one slot per description so that indexes keep
                // lining up.
                foreach(var cd in countersDescriptionsList)
                    _counters.Add(SafeNullCounter);

                return;
            }
            // A failure here is only logged, and opening the counters is still tried because the
            // category may already be present.
            try
            {
                CheckAndCreatePerfCategory(categoryName, categoryHelp, countersDescriptionsList);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Ошибка при создании категории счетчиков производительности (" + categoryName + "):");
            }

            foreach(var cd in countersDescriptionsList)
            {
                try
                {
                    // A counter that fails to open is replaced by the null counter, so later
                    // indexes stay in place.
                    _counters.Add(new PerfCounterWrapper(cd, categoryName, instanceName));
                }
                catch (Exception e)
                {
                    Logger.Warn(e, String.Format("Ошибка при создании счетчика производительности ({0}{1}{2}):", categoryName, cd, instanceName));
                    _counters.Add(SafeNullCounter);
                }
            }
        }

        /// <summary>
        /// Out-of-range indexes, including negative ones, return the null counter instead of
        /// throwing.
        /// </summary>
        public IPerfCounter this[Int32 index]
        {
            get
            {
                try
                {
                    return _counters[index];
                }
                catch (Exception)
                {
                    return SafeNullCounter;
                }
            }
        }

        /// <summary>
        /// Only the category name and help text are compared, not the counter set, so a changed
        /// counter list is installed only if the help text changes too. When the text differs, the
        /// category is deleted and recreated as multi-instance from the descriptions. Failures here
        /// are caught and logged by the constructor.
        /// </summary>
        private static void CheckAndCreatePerfCategory(string categoryName, string categoryHelp, IEnumerable<PerfCounterDescription> countersDescs)
        {
            var category = PerformanceCounterCategory.GetCategories().FirstOrDefault(ct => ct.CategoryName == categoryName);
            if (category != null)
            {
                if (category.CategoryHelp == categoryHelp)
                    return;
                else
                    PerformanceCounterCategory.Delete(categoryName);
            }

            var createList = new CounterCreationDataCollection();
            foreach(var cd in countersDescs)
                createList.Add(new CounterCreationData(cd.CounterName, cd.CounterHelp, cd.CounterType));

            PerformanceCounterCategory.Create(categoryName, categoryHelp, PerformanceCounterCategoryType.MultiInstance, createList);
        }

        #region Safe Null Counter класс

        /// <summary>
        /// Безопасный нулевой счетчик, не дающий ислючений
        /// </summary>
        private class SafeNullPerfCounter : IPerfCounter
        {
            #region Implementation of IPerfCounter

            public string CategoryName { get { return "NullPerfCounter"; } }
            public string CounterName  { get { return "NullPerfCounter"; } }
            public string InstanceName { get { return "NullPerfCounter"; } }

            public PerformanceCounterType CounterType { get; private set; }

            /// <summary>
            /// Every member returns -1 and ignores writes, so a missing or disabled counter changes
            /// nothing.
            /// </summary>
            public long RawValue
            {
                get { return -1; }
                set { }
            }

            public long Increment()
            {
                return -1;
            }

            public long Decrement()
            {
                return -1;
            }

            public long IncrementBy(long value)
            {
                return -1;
            }

            public float NextValue()
            {
                return -1f;
            }

            #endregion
        }

        #endregion
    }
}
