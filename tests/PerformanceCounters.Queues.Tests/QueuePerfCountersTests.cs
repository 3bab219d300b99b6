/*
 * Checks the queue-related counter classes by the amount each call adds to the raw values of their
 * category, using AssertAdded and the switched-on fixture from PerfCountersTestsBase.
 */
using Xunit;

namespace Daldenor.Jalsanor.PerformanceCounters.Tests
{
    public class QueuePerfCountersTests : PerfCountersTestsBase
    {
        [Fact]
        public void ChannelCountsEachTransfer()
        {
            var channel = new ChannelPerfCounters(_instance);

            // There are two transfers, so Frequency and DataSizeBase count 2, while DataFrequency
            // and DataSize add the sizes, 1000 + 500 = 1500.
            AssertAdded("VN9.Channel", new[] { "Frequency", "DataFrequency", "DataSize", "DataSizeBase" }, new long[] { 2, 1500, 1500, 2 }, () =>
            {
                channel.DataWasSentOrReceived(1000);
                channel.DataWasSentOrReceived(500);
            });
        }

        [Fact]
        public void QueueLimiterEnqueueSkipDequeue()
        {
            var limiter = new QueueLimiterPerfCounters(_instance);

            // The expected totals are these: three enqueues of any form add 3 to InputFrequency,
            // QueueLen ends 1 higher after the Skip and the Dequeue, and Skiped ends 2 higher.
            AssertAdded("VN9.QueueLimiters", new[] { "InputFrequency", "QueueLen", "Skiped" }, new long[] { 3, 1, 2 }, () =>
            {
                limiter.Enqueue();
                limiter.Enqueue(true);
                limiter.Enqueue(false);
                limiter.Skip();
                limiter.Dequeue();
            });
        }

        [Fact]
        public void QueueTypesClampAboveOthersAndKeepAll()
        {
            var types = new QueueTypesPerfCounters(_instance);

            AssertAdded("VN9.QueuesController", new[] { "OtherChannels", "IntegralChannels", "TcpReceivers", "AllChannels" }, new long[] { 1, 1, 0, 2 }, () =>
            {
                // Type 9 counts twice as OtherChannels and type 0 once as IntegralChannels, with
                // AllChannels taking all three; Decrement(42) also lands in OtherChannels, giving
                // 2 − 1 = 1 there and 3 − 1 = 2 in AllChannels, and TcpReceivers is untouched.
                types.Increment(9);
                types.Increment(9);
                types.Increment(0);
                types.Decrement(42);
            });
        }
    }
}
