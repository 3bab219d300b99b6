/*
 * Exercises the other counter classes in the same way, comparing raw values before and after calls
 * in each VN9 category, and checks the rules around Initialize and the enable switch. The switch
 * comes from the Debug section of the config file. The switched-off case runs SwitchedOffProbe in
 * a separate AppDomain pointed at a folder with no config file, and then checks that the counter
 * the probe touched kept its value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Daldenor.Jalsanor.JalsaNorParameters;
using Xunit;

namespace Daldenor.Jalsanor.PerformanceCounters.Tests
{
    public class PerfCountersTests : PerfCountersTestsBase
    {
        [Fact]
        public void MemoryAllocThenFree()
        {
            var memory = new MemoryPerfCounters(_instance);

            // AllocBlocks grows by 3 − 1 = 2 and AllocMemory by 3 × 4096 − 4096 = 8192, while the
            // two frequency counters count 3 allocations and 1 free.
            AssertAdded("VN9.Memory", new[] { "AllocBlocks", "AllocMemory", "AllocFrequency", "FreeFrequency" }, new long[] { 2, 8192, 3, 1 }, () =>
            {
                memory.AllocMemory(4096, 3);
                memory.FreeMemory(4096);
            });
        }

        [Fact]
        public void ProcessingCountsDurationAndData()
        {
            var processing = new ProcessingPerfCounters(_instance);
            // Duration is read on its own because its increase, the measured time, cannot be known
            // in advance.
            var duration = Read("VN9.Processing", "Duration");

            AssertAdded("VN9.Processing", new[] { "ProcessingFrequency", "DurationBase", "DataSize", "DataSizeBase", "DataFrequency" }, new long[] { 1, 1, 100, 1, 100 }, () =>
            {
                processing.StartProcessing();
                // The sleep puts at least 30 ms between the start and DataWasProcessed, and the
                // range check below relies on that.
                Thread.Sleep(30);
                processing.DataWasProcessed(100);
            });
            Assert.InRange(processing.ProcessingDuration, 30, 10000);
            // The Duration counter grows by exactly the ProcessingDuration that the object
            // reports.
            Assert.Equal(duration + processing.ProcessingDuration, Read("VN9.Processing", "Duration"));
        }

        [Fact]
        public void FrequencyStepsAddUp()
        {
            var frequency = new FrequencyPerfCounters(_instance);

            AssertAdded("VN9.Frequency", new[] { "Frequency" }, new long[] { 5 }, () =>
            {
                frequency.Step();
                // Step adds 1 and StepBy(4) adds 4, for 5 in all.
                frequency.StepBy(4);
            });
        }

        [Fact]
        public void QuantitySetThenIncrement()
        {
            var quantity = new QuantityPerfCounters(_instance);
            // The value is read directly instead of through AssertAdded because SetValue replaces
            // whatever the shared counter held: 10 + 1 − 3 = 8, so the earlier 7 is lost and
            // negative increments subtract.
            quantity.Increment(7);
            quantity.SetValue(10);
            quantity.Increment();
            quantity.Increment(-3);

            Assert.Equal(8, Read("VN9.Quantity", "Quantity"));
        }

        [Fact]
        public void InitializeTwiceThrows()
        {
            // The parameterless constructor leaves initialization to an explicit call, and a
            // second call throws; the constructor that takes an instance name counts as the first
            // call.
            IMemoryPerfCounters memory = new MemoryPerfCounters();
            memory.Initialize(_instance);

            Assert.Throws<InvalidOperationException>(() => memory.Initialize(_instance));
            Assert.Throws<InvalidOperationException>(() => ((IProcessingPerfCounters)new ProcessingPerfCounters(_instance)).Initialize(_instance));
        }

        [Fact]
        public void SwitchedOffEveryCallDoesNothing()
        {
            // Sets the shared Quantity counter to 1 in this switched-on domain, the value that
            // must survive the probe's calls.
            new QuantityPerfCounters(_instance).SetValue(1);
            var emptyDir = Path.Combine(Path.GetTempPath(), "jalsanor_perf_off_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(emptyDir);
            // The switch is read once per process, so the switched-off side runs in a domain of its own.
            var domain = AppDomain.CreateDomain("switched_off", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The probe is created inside the new domain and, as a MarshalByRefObject, is
                // called through a proxy, with only strings and a bool crossing the boundary.
                var probe = (SwitchedOffProbe)domain.CreateInstanceAndUnwrap(typeof(SwitchedOffProbe).Assembly.FullName, typeof(SwitchedOffProbe).FullName);
                Assert.False(probe.Run(emptyDir, _instance));
            }
            finally
            {
                AppDomain.Unload(domain);
                // The probe's setter wrote JalsaNorExecutionPath to the registry, so that value is
                // removed here.
                RemoveExecutionPath();
                Directory.Delete(emptyDir, true);
            }

            // The probe's SetValue(5) and Increment(3) left the shared counter at 1, so switched
            // off they changed nothing.
            Assert.Equal(1, Read("VN9.Quantity", "Quantity"));
        }
    }

    public class SwitchedOffProbe : MarshalByRefObject
    {
        public bool Run(string dir, string instance)
        {
            // With no config file in the folder the switch reads as off. The repeated Initialize,
            // which throws when counters are switched on, passes here, and the return value is the
            // switch itself.
            JalsaNorParams.JalsaNorExecutionPath = dir;
            IQuantityPerfCounters quantity = new QuantityPerfCounters();
            quantity.Initialize(instance);
            quantity.Initialize(instance);
            quantity.SetValue(5);
            new QuantityPerfCounters(instance).Increment(3);
            return quantity.IsEnable();
        }
    }
}
