/*
 * Tests a set of general tools: a queue processor that retries or drops items, and a harmonizer
 * that carries old ids over to equal new schedules. It also covers a timer whose runs must not
 * overlap, a static message hub with per-period call statistics, unique name picking, XML
 * attribute helpers, and an XElement serializer that asks a context about each member. Tests that
 * start threads poll with a bounded wait instead of sleeping a fixed time. The message hub test
 * uses static handler lists and counters and the global NLog configuration, so that state lasts
 * for the whole test process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Daldenor.Jalsanor.Tools.Queues;
using Daldenor.Jalsanor.Tools.ScheduleHarmonization;
using Daldenor.Jalsanor.Tools.Serialization;
using Daldenor.Jalsanor.Tools.Timers;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Daldenor.Jalsanor.Tools.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Returns false after ten seconds instead of blocking, so a worker that never finishes
        /// fails the assertion rather than hanging the run.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void QueueProcessorRetriesDropsThrowingItemAndDisposesTheRest()
        {
            var processed = new ConcurrentQueue<string>();
            var disposed = new ConcurrentQueue<string>();
            int tries = 0;
            // The handler's bool result decides each item's fate: true finishes it, false leaves
            // it for another try, and a throw drops it.
            var queue = new QueueProcessor<string>(item =>
            {
                if (item == "bad")
                    throw new InvalidOperationException(item);
                // "retry" fails twice and succeeds on its third call, so tries ends at 3.
                if (item == "retry" && Interlocked.Increment(ref tries) < 3)
                    return false;
                processed.Enqueue(item);
                // "stuck" is recorded on each call but never finishes, so it stays at the head and
                // "left" behind it is never handled.
                return item != "stuck";
            }, disposed.Enqueue, "test", LogManager.GetLogger("test"));

            queue.Enqueue("bad");
            queue.Enqueue("retry");
            // The queue empties once "bad" is dropped and "retry" finishes; the dropped item
            // reaches neither callback.
            Assert.True(WaitFor(() => queue.IsEmpty));
            foreach (var item in new[] { "ok", "stuck", "left" })
                queue.Enqueue(item);
            Assert.True(WaitFor(() => processed.Contains("stuck")));
            queue.Dispose();

            // Distinct is needed because "stuck" is recorded again on every retry.
            Assert.Equal(new[] { "retry", "ok", "stuck" }, processed.Distinct());
            Assert.Equal(3, tries);
            // On Dispose, the items still queued go to the dispose callback in queue order.
            Assert.Equal(new[] { "stuck", "left" }, disposed);
            Assert.Throws<ObjectDisposedException>(() => queue.Enqueue("late"));
        }

        private class Schedule
        {
            public int Id;
            public string Body;
            public bool Active = true;
        }

        private class BodyComparer : IEqualityComparer<Schedule>
        {
            public bool Equals(Schedule x, Schedule y) => StringComparer.OrdinalIgnoreCase.Equals(x.Body, y.Body);
            public int GetHashCode(Schedule obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Body);
        }

        [Fact]
        public void HarmonizerKeepsOldIdsForEqualSchedules()
        {
            // Old id 3 is inactive, yet the expected map still gives new id 12 the old id 3.
            var old = new List<Schedule> { new Schedule { Id = 1, Body = "a" }, new Schedule { Id = 2, Body = "b" }, new Schedule { Id = 3, Body = "c", Active = false } };
            var fresh = new List<Schedule> { new Schedule { Id = 10, Body = "b" }, new Schedule { Id = 11, Body = "a" }, new Schedule { Id = 12, Body = "c" } };

            var output = Harmonizer.Harmonize(new HarmonizationInput<int, Schedule>(old, fresh, EqualityComparer<int>.Default, new BodyComparer(), s => s.Id, s => s.Active));

            // Matched by body: new 11 ("a") keeps 1, 10 ("b") keeps 2, and 12 ("c") keeps 3.
            Assert.Equal(new Dictionary<int, int> { { 11, 1 }, { 10, 2 }, { 12, 3 } }, output.NewIdToHarmonizedId);

            // Keyed by body, case-insensitively: "a" is "A", so "B" may not take it.
            var byBody = Harmonizer.Harmonize(new HarmonizationInput<string, Schedule>(
                new List<Schedule> { new Schedule { Body = "A" } }, new List<Schedule> { new Schedule { Body = "a" }, new Schedule { Body = "B" } },
                StringComparer.OrdinalIgnoreCase, new BodyComparer(), s => s.Body, s => s.Active));
            Assert.Equal(new Dictionary<string, string> { { "B", "B" } }, byBody.NewIdToHarmonizedId);
        }

        [Fact]
        public void SequentialTimerRunsOneAtATimeAndSurvivesErrors()
        {
            // overlapped counts runs that start while another run is still inside the action.
            int calls = 0, running = 0, overlapped = 0;
            using (new SequentialTimer(() =>
                   {
                       if (Interlocked.Increment(ref running) > 1)
                           overlapped++;
                       // Sleeping 30 ms against a 5 ms period makes ticks fall due while a run is
                       // in progress, so any overlap would raise running above 1.
                       Thread.Sleep(30);
                       Interlocked.Decrement(ref running);
                       // The first run throws; reaching four calls shows the timer keeps going
                       // after an exception.
                       if (Interlocked.Increment(ref calls) == 1)
                           throw new InvalidOperationException("first run fails");
                   }, "test", TimeSpan.FromMilliseconds(5)))
            {
                Assert.True(WaitFor(() => calls >= 4));
            }
            int afterDispose = calls;
            Thread.Sleep(200);

            Assert.Equal(0, overlapped);
            // A run already under way when Dispose returns may still finish, so the test allows at
            // most one call afterwards.
            Assert.InRange(calls, afterDispose, afterDispose + 1);
        }

        public class Alarm
        {
            public string Text;
        }

        public class AlarmHandler : IMessageHandler<Alarm>
        {
            public static readonly List<string> Received = new List<string>();
            public void HandleMessage(Alarm message) => Received.Add(message.Text);
        }

        public class Door : IConditionalMessage
        {
            public bool ConditionToSend { get; set; }
        }

        public class DoorHandler : IMessageHandler<Door>
        {
            public static int Count;
            public void HandleMessage(Door message) => Count++;
        }

        public class Smoke { }

        public class Heat { }

        public class SensorHandler : IMessageHandler<Smoke>, IMessageHandler<Heat>
        {
            public static int Count;
            public void HandleMessage(Smoke message) => Count++;
            public void HandleMessage(Heat message) => Count++;
        }

        public class BrokenHandler : IMessageHandler<Smoke>, IMessageHandler<Heat>
        {
            public void HandleMessage(Smoke message) => throw new InvalidOperationException("broken");
            public void HandleMessage(Heat message) => throw new InvalidOperationException("broken");
        }

        [Fact]
        public void TotalCommunicatorDeliversAndLogs()
        {
            var memory = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            // Captures only the TotalCommunicator logger from Info to Fatal, with bare messages,
            // so the assertions can match the log text.
            config.AddRule(LogLevel.Info, LogLevel.Fatal, memory, "TotalCommunicator");

            // Handlers of two message types, whose sends a later handler aborts.
            TotalCommunicator.RegisterMessageHandlers(new[] { typeof(SensorHandler), typeof(BrokenHandler), typeof(DoorHandler), typeof(IMessageHandler<Door>) });
            // BrokenHandler throws after SensorHandler has run, so each send fails, yet
            // SensorHandler still counts it: 2 after both sends.
            Assert.Throws<InvalidOperationException>(() => TotalCommunicator.SendMessage(new Heat()));
            Assert.Throws<InvalidOperationException>(() => TotalCommunicator.SendMessage(new Smoke()));
            Assert.Equal(2, SensorHandler.Count);
            LogManager.Configuration = config;

            TotalCommunicator.RegisterHandler(new AlarmHandler());
            TotalCommunicator.SendMessage(new Alarm { Text = "fire" });
            TotalCommunicator.SendMessageDynamic(new Alarm { Text = "smoke" });
            // A conditional message with ConditionToSend false is not delivered; the one with true
            // is.
            TotalCommunicator.SendMessageOnCondition(new Door { ConditionToSend = false });
            TotalCommunicator.SendMessageOnCondition(new Door { ConditionToSend = true });
            // Sending by type alone also reaches DoorHandler; the count of 2 shows that this send
            // and the true conditional send each reached it once.
            TotalCommunicator.SendMessage<Door>();
            TotalCommunicator.Log();
            // The second Log reports zero calls, so each Log starts a new counting period.
            TotalCommunicator.Log();
            // Clears the global NLog configuration so later tests do not log into this memory
            // target.
            LogManager.Configuration = null;

            Assert.Equal(new[] { "fire", "smoke" }, AlarmHandler.Received);
            Assert.Equal(2, DoorHandler.Count);
            var first = memory.Logs[0];
            // The first entry names the message type in angle brackets followed by the handler's
            // full type name, with two calls: the typed send and the dynamic send.
            Assert.Contains("<Alarm>" + typeof(AlarmHandler).FullName, first);
            Assert.Contains("CallsCount:\t2", first);
            Assert.Contains("CallsCount:\t0", memory.Logs[1]);
            Assert.Contains("Total period messages info:", memory.Logs[1]);
        }

        [Fact]
        public void UniqueNamesAndFreeNumbers()
        {
            // "Cam" itself and the numbers 1 and 2 are taken.
            var taken = new HashSet<string> { "Cam", "Cam 2", "Cam 1" };

            // The base name is taken, so numbering starts and the first free number, 3, is used;
            // the format-only overload gives the same result.
            Assert.Equal("Cam 3", UniqueNameCreator.GetName("Cam", "Cam {0}", taken.Contains));
            Assert.Equal("Cam 3", UniqueNameCreator.GetName("Cam {0}", taken.Contains));
            // A base name that is not taken is returned as is.
            Assert.Equal("New", UniqueNameCreator.GetName("New", "Cam {0}", taken.Contains));
            var numbers = new HashSet<string> { "1", "2", "4" };
            // The lowest gap in 1, 2, 4 is 3; with the extra "x" argument, the expected result is
            // 5 instead.
            Assert.Equal("3", UniqueNameCreator.GetFreeNumber(numbers));
            Assert.Equal("5", UniqueNameCreator.GetFreeNumber(numbers, "x"));
        }

        [Fact]
        public void XmlAttributesRoundTripAndBadOnesThrow()
        {
            var guid = Guid.NewGuid();
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Camera");
                // The extension overloads write numbers and Guids as attribute text; 1.5 is
                // expected as "1.5".
                writer.WriteAttributeString("Scale", 1.5f);
                writer.WriteAttributeString("Gain", 0.125f);
                writer.WriteAttributeString("Id", guid);
                writer.WriteAttributeString("Port", "8080");
                writer.WriteAttributeString("Bad", "x");
                writer.WriteEndElement();
            }

            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                Assert.Equal("1.5", reader.GetAttribute("Scale"));
                Assert.Equal(1.5f, reader.ReadAttributeAsFloat("Scale"));
                Assert.Equal(0.125f, reader.ReadAttributeAsFloat("Gain"));
                Assert.Equal(guid, reader.ReadAttributeAsGuid("Id"));
                Assert.Equal(8080, reader.ReadAttributeAsInt("Port"));
                Assert.Equal("8080", reader.ReadAttributeAsString("Port"));
                // 8080 exceeds the byte range of 0 to 255, so the byte reader throws XmlException.
                Assert.Throws<XmlException>(() => reader.ReadAttributeAsByte("Port"));
                Assert.Throws<XmlException>(() => reader.ReadAttributeAsGuid("Bad"));
                // A missing attribute also throws XmlException rather than yielding a default.
                Assert.Throws<XmlException>(() => reader.ReadAttributeAsFloat("Missing"));
            }
        }

        public enum Mode { Off, Live, Archive }

        public class Settings
        {
            public int Number;
            public double Ratio;
            public string Name;
            public Mode Mode;
            public Guid Id;
            public DateTime Created;
            public TimeSpan Period;
            public byte[] Key;
            public List<string> Tags;
            public int[] Ports;
            public SerializableDictionary<string, int> Limits;
            public Settings Child;
            /// <summary>
            /// Excluded by SkipSecret, so it is neither written nor restored.
            /// </summary>
            public string Secret;
        }

        public class Camera
        {
            public string Name { get; set; }
            /// <summary>
            /// Title and the indexer have no setter, and the round trip below still succeeds with
            /// them present.
            /// </summary>
            public string Title => "Camera " + Name;
            public int this[int channel] => channel;
            public SerializableDictionary<string, Settings> Views;
        }

        private class SkipSecret : ISerializationContext
        {
            /// <summary>
            /// Returning false for a member named Secret keeps that member out of the output.
            /// </summary>
            public bool NeedSerialize(MemberInfo member) => member.Name != "Secret";
        }

        [Fact]
        public void XElementSerializerRoundTripWithContext()
        {
            // The values cover primitives, a non-ASCII string, an enum, a Guid, a UTC DateTime, a
            // TimeSpan, a byte array, a list with a null entry, an array, a dictionary and a
            // nested object.
            var source = new Settings
            {
                Number = 7, Ratio = 0.25, Name = "Вход", Mode = Mode.Archive, Id = Guid.NewGuid(),
                Created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), Period = TimeSpan.FromMinutes(90),
                Key = new byte[] { 1, 2, 255 }, Tags = new List<string> { "a", null, "b" }, Ports = new[] { 80, 443 },
                Limits = new SerializableDictionary<string, int> { { "fps", 25 }, { "bitrate", 4096 } },
                Child = new Settings { Number = 1 }, Secret = "hidden"
            };

            var element = new XElementSerializer(new SkipSecret()).Serialize(source);
            // The copy is read by a serializer without a context, from reparsed text, so nothing
            // depends on the original element instance.
            var copy = (Settings)new XElementSerializer().Deserialize(XElement.Parse(element.ToString()));

            // Enums are written by name.
            Assert.Equal("Archive", (string)element.Attribute("Mode"));
            Assert.Null(element.Attribute("Secret"));
            Assert.Null(copy.Secret);
            // DateTime equality compares ticks only, so this check does not show whether the Kind
            // survives.
            Assert.Equal((source.Number, source.Ratio, source.Name, source.Mode, source.Id, source.Created, source.Period),
                (copy.Number, copy.Ratio, copy.Name, copy.Mode, copy.Id, copy.Created, copy.Period));
            Assert.Equal(source.Key, copy.Key);
            // The null list entry is not restored, leaving only "a" and "b".
            Assert.Equal(new[] { "a", "b" }, copy.Tags);
            Assert.Equal(source.Ports, copy.Ports);
            Assert.Equal(source.Limits, copy.Limits);
            Assert.Equal(1, copy.Child.Number);
            // A list left null on the child stays null rather than becoming empty.
            Assert.Null(copy.Child.Tags);

            var camera = new Camera { Name = "Gate", Views = new SerializableDictionary<string, Settings> { { "none", null }, { "main", new Settings { Number = 2 } } } };
            var cameraCopy = (Camera)new XElementSerializer().Deserialize(XElement.Parse(new XElementSerializer().Serialize(camera).ToString()));
            Assert.Equal("Gate", cameraCopy.Name);
            // The null-valued "none" entry does not come back, leaving only "main".
            Assert.Equal(2, cameraCopy.Views.Single().Value.Number);
        }
    }
}
