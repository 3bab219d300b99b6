using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldenor.Jalsanor.JalsaNorParameters;
using Daldenor.Jalsanor.RegistryUtility;
using Microsoft.Win32;
using Xunit;

namespace Daldenor.Jalsanor.PerformanceCounters.Tests
{
    /// <summary>
    /// Switches the counters on for this process: an install folder whose JalsaNorConfig.xml has
    /// IsPerfCountersEnable True in Debug is named in the registry until the switch has been read.
    /// </summary>
    public sealed class CountersSwitchedOn : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "jalsanor_perf_" + Guid.NewGuid().ToString("N"));

        public CountersSwitchedOn()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "JalsaNorConfig.xml"),
                "<JalsaNorConfig><Debug><Param Name='IsPerfCountersEnable' Value='True'/></Debug></JalsaNorConfig>");
            JalsaNorParams.JalsaNorExecutionPath = _dir;
            JalsaNorParams.UpdateFileStore();
            Assert.True(((IQuantityPerfCounters)new QuantityPerfCounters()).IsEnable());
            PerfCountersTestsBase.RemoveExecutionPath();
        }

        public void Dispose() => Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Mono keeps one value per counter of a custom category, whatever the instance name, so the
    /// tests compare what a call adds. Its categories share one memory page a process, which
    /// the seven categories outgrow, so they are tested in two projects.
    /// </summary>
    public abstract class PerfCountersTestsBase : IClassFixture<CountersSwitchedOn>
    {
        protected readonly string _instance = "test";

        internal static void RemoveExecutionPath()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(VNRegistry.JalsaNorPath, true))
                key.DeleteValue("JalsaNorExecutionPath", false);
        }

        protected long Read(string category, string counter) => new PerformanceCounter(category, counter, _instance, true).RawValue;

        protected void AssertAdded(string category, string[] counters, long[] added, Action act)
        {
            var before = counters.Select(c => Read(category, c)).ToArray();
            act();
            Assert.Equal(added, counters.Select((c, i) => Read(category, c) - before[i]).ToArray());
        }
    }
}
