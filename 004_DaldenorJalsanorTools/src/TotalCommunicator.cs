/*
 * Routes messages to the handlers registered for their static message type and times each handler
 * and each send in milliseconds. RegisterHandler wraps a handler in a timing delegate and appends
 * it to a per-type static delegate chain, and SendMessage invokes that chain and records the total
 * time of the send. Statistics live in two dictionaries, one per message type and one per handler
 * instance, and one lock guards both. Each entry holds a period block and a running-total block;
 * Log writes both and then clears the period blocks, so each Log call covers the interval since
 * the previous one. RegisterMessageHandlers and SendMessageDynamic reach the generic methods
 * through reflection when types are known only at run time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace Daldenor.Jalsanor.Tools
{
    public static class TotalCommunicator
    {
        private static readonly Logger Logger = LogManager.GetLogger("TotalCommunicator");

        /// <summary>
        /// Timing covers only HandleMessage and is recorded only when it returns normally. A
        /// throwing handler is logged with its type name and rethrown, which also stops the later
        /// delegates in the chain for that send. Registering the same instance twice appends two
        /// delegates that feed one shared statistics entry.
        /// </summary>
        public static void RegisterHandler<TMessage>(IMessageHandler<TMessage> handler)
        {
            Action<TMessage> action = msg =>
            {
                try
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();

                    handler.HandleMessage(msg);

                    // The lock is taken after the handler returns, so handler code never runs
                    // while holding it; the entry is created on the handler's first completed
                    // call.
                    lock (Lock)
                    {
                        if (!HandlersLogInfo.ContainsKey(handler))
                        {
                            HandlersLogInfo[handler] = new GlobalLogInfo();
                        }
                        AddLogInfo(HandlersLogInfo[handler], stopwatch.ElapsedMilliseconds);
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("TotalCommunicator.SendMessage : Ошибка исполнения обработчика " + handler.GetType().FullName, ex);
                    throw;
                }
            };

            // The chain is chosen by the type argument TMessage, so this delegate fires only for
            // sends made with exactly that type, not with a base or derived type.
            MessageHandlers<TMessage>.Handlers += action;
        }


        /// <summary>
        /// Pairs a block that each Log call resets with a block that keeps accumulating for the
        /// life of the process.
        /// </summary>
        private class GlobalLogInfo
        {
            public GlobalLogInfo()
            {
                // Min starts at Int64.MaxValue so the first Math.Min takes the first sample. Log
                // prints 0 instead while CallsCount is 0.
                LastPeriodInfo = new HandlerDebugInfo { MinElapsedMs = Int64.MaxValue };
                TotalPeriodInfo = new HandlerDebugInfo { MinElapsedMs = Int64.MaxValue };
            }

            public HandlerDebugInfo LastPeriodInfo { get; private set; }
            public HandlerDebugInfo TotalPeriodInfo { get; private set; }

        }

        /// <summary>
        /// Averages are whole milliseconds from integer division and are recomputed from the sum on
        /// each sample.
        /// </summary>
        private class HandlerDebugInfo
        {
            public Int64 MinElapsedMs { get; set; }
            public Int64 MaxElapsedMs { get; set; }
            public Int64 AvgElapsedMs { get; set; }
            public Int64 SumElapsedMs { get; set; }
            public Int64 CallsCount { get; set; }

        }

        /// <summary>
        /// Keyed by the type argument of each SendMessage that completed without an exception.
        /// </summary>
        private static readonly Dictionary<Type, GlobalLogInfo> MessagesLogInfo = new Dictionary<Type, GlobalLogInfo>();
        /// <summary>
        /// Keyed by the handler object through its Equals and GetHashCode, so one instance
        /// registered for several message types has one merged entry.
        /// </summary>
        private static readonly Dictionary<object, GlobalLogInfo> HandlersLogInfo = new Dictionary<object, GlobalLogInfo>();
        /// <summary>
        /// Guards both dictionaries and every counter inside them; the timing paths and Log all
        /// take it.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Reports the argument of the first IMessageHandler&lt;&gt; interface found, so a handler
        /// for several message types is shown under, and sorted by, just one of them.
        /// </summary>
        private static Type GetMessageType(object handler)
        {
            var type = handler.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IMessageHandler<>));
            return type != null ? type.GenericTypeArguments[0] : null;
        }

        /// <summary>
        /// The report and the reset both run under Lock, so sends that finish while logging is
        /// under way wait for it. The period blocks are cleared even when building the report
        /// throws, so that period's figures are dropped rather than carried into the next one.
        /// </summary>
        public static void Log()
        {
            lock (Lock)
            {
                try
                {
                    var sb = new StringBuilder();

                    // Handlers are ordered first by their message type's total time, then by their
                    // own time, so handlers of the busiest message types come first.
                    // A message type with no completed send yet sorts as 0.
                    var handlersSorted = HandlersLogInfo.OrderByDescending(x => MessagesLogInfo.TryGetValue(GetMessageType(x.Key), out var info) ? info.LastPeriodInfo.SumElapsedMs : 0).ThenByDescending(x => x.Value.LastPeriodInfo.SumElapsedMs).ToList();
                    var lastMessagesSorted = MessagesLogInfo.OrderByDescending(x => x.Value.LastPeriodInfo.SumElapsedMs).ToList();

                    var handlersTotalSorted = HandlersLogInfo.OrderByDescending(x => MessagesLogInfo.TryGetValue(GetMessageType(x.Key), out var info) ? info.TotalPeriodInfo.SumElapsedMs : 0).ThenByDescending(x => x.Value.TotalPeriodInfo.SumElapsedMs).ToList();
                    var totalMessagesSorted = MessagesLogInfo.OrderByDescending(x => x.Value.TotalPeriodInfo.SumElapsedMs).ToList();

                    sb.AppendLine("Last period handlers info:");
                    foreach (var pair in handlersSorted)
                    {
                        var messageType = GetMessageType(pair.Key);
                        sb.Append("<");
                        sb.Append(messageType != null ? messageType.Name : "");
                        sb.Append(">");
                        sb.Append(pair.Key.GetType().FullName);
                        sb.Append("\tMinElapsedTime:\t");
                        sb.Append((pair.Value.LastPeriodInfo.CallsCount == 0) ? 0 : pair.Value.LastPeriodInfo.MinElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("AvgElapsedTime:\t");
                        sb.Append(pair.Value.LastPeriodInfo.AvgElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("MaxElapsedTime:\t");
                        sb.Append(pair.Value.LastPeriodInfo.MaxElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("SumElapsedTime:\t");
                        sb.Append(pair.Value.LastPeriodInfo.SumElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("CallsCount:\t");
                        sb.Append(pair.Value.LastPeriodInfo.CallsCount);
                        sb.Append("\n");
                    }

                    sb.AppendLine("Last period messages info:");
                    foreach (var pair in lastMessagesSorted)
                    {
                        sb.Append(pair.Key.FullName);
                        sb.Append("\tMinElapsedTime:\t");
                        sb.Append((pair.Value.LastPeriodInfo.CallsCount == 0) ? 0 : pair.Value.LastPeriodInfo.MinElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("AvgElapsedTime:\t");
                        sb.Append(pair.Value.LastPeriodInfo.AvgElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("MaxElapsedTime:\t");
                        sb.Append(pair.Value.LastPeriodInfo.MaxElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("SumElapsedTime:\t");
                        sb.Append(pair.Value.LastPeriodInfo.SumElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("CallsCount:\t");
                        sb.Append(pair.Value.LastPeriodInfo.CallsCount);
                        sb.Append("\n");
                    }


                    sb.AppendLine("Total period handlers info:");
                    foreach (var pair in handlersTotalSorted)
                    {
                        var messageType = GetMessageType(pair.Key);
                        sb.Append("<");
                        sb.Append(messageType != null ? messageType.Name : "");
                        sb.Append(">");
                        sb.Append(pair.Key.GetType().FullName);
                        sb.Append("\tMinElapsedTime:\t");
                        sb.Append((pair.Value.TotalPeriodInfo.CallsCount == 0) ? 0 : pair.Value.TotalPeriodInfo.MinElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("AvgElapsedTime:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.AvgElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("MaxElapsedTime:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.MaxElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("SumElapsedTime:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.SumElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("CallsCount:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.CallsCount);
                        sb.Append("\n");
                    }

                    sb.AppendLine("Total period messages info:");
                    foreach (var pair in totalMessagesSorted)
                    {
                        sb.Append(pair.Key.FullName);
                        sb.Append("\tMinElapsedTime:\t");
                        sb.Append((pair.Value.TotalPeriodInfo.CallsCount == 0) ? 0 : pair.Value.TotalPeriodInfo.MinElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("AvgElapsedTime:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.AvgElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("MaxElapsedTime:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.MaxElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("SumElapsedTime:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.SumElapsedMs);
                        sb.Append("\tms\t");
                        sb.Append("CallsCount:\t");
                        sb.Append(pair.Value.TotalPeriodInfo.CallsCount);
                        sb.Append("\n");
                    }

                    // The lambda defers ToString until NLog has checked that Info is enabled.
                    Logger.Info(() => sb.ToString());
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("TotalCommunicator.Log : ", ex);
                }

                // Only period blocks start over here; total blocks keep accumulating across Log
                // calls.
                foreach (var logInfo in MessagesLogInfo.Values)
                {
                    logInfo.LastPeriodInfo.MinElapsedMs = Int64.MaxValue;
                    logInfo.LastPeriodInfo.AvgElapsedMs = 0;
                    logInfo.LastPeriodInfo.MaxElapsedMs = 0;
                    logInfo.LastPeriodInfo.SumElapsedMs = 0;
                    logInfo.LastPeriodInfo.CallsCount = 0;

                }

                foreach (var logInfo in HandlersLogInfo.Values)
                {
                    logInfo.LastPeriodInfo.MinElapsedMs = Int64.MaxValue;
                    logInfo.LastPeriodInfo.AvgElapsedMs = 0;
                    logInfo.LastPeriodInfo.MaxElapsedMs = 0;
                    logInfo.LastPeriodInfo.SumElapsedMs = 0;
                    logInfo.LastPeriodInfo.CallsCount = 0;

                }
            }
        }

        /// <summary>
        /// Callers must hold Lock. Both blocks get the same update, and the average uses the sum
        /// and count from before this sample, e.g. sum 10 over 2 calls plus a 5 ms sample gives (10
        /// + 5) / 3 = 5.
        /// </summary>
        private static void AddLogInfo(GlobalLogInfo logInfo, Int64 elapsedMilliseconds)
        {
            logInfo.LastPeriodInfo.MinElapsedMs = Math.Min(logInfo.LastPeriodInfo.MinElapsedMs, elapsedMilliseconds);
            logInfo.LastPeriodInfo.MaxElapsedMs = Math.Max(logInfo.LastPeriodInfo.MaxElapsedMs, elapsedMilliseconds);
            logInfo.LastPeriodInfo.AvgElapsedMs = (logInfo.LastPeriodInfo.SumElapsedMs + elapsedMilliseconds) / (logInfo.LastPeriodInfo.CallsCount + 1);
            logInfo.LastPeriodInfo.SumElapsedMs = logInfo.LastPeriodInfo.SumElapsedMs + elapsedMilliseconds;
            logInfo.LastPeriodInfo.CallsCount = logInfo.LastPeriodInfo.CallsCount + 1;
            logInfo.TotalPeriodInfo.MinElapsedMs = Math.Min(logInfo.TotalPeriodInfo.MinElapsedMs, elapsedMilliseconds);
            logInfo.TotalPeriodInfo.MaxElapsedMs = Math.Max(logInfo.TotalPeriodInfo.MaxElapsedMs, elapsedMilliseconds);
            logInfo.TotalPeriodInfo.AvgElapsedMs = (logInfo.TotalPeriodInfo.SumElapsedMs + elapsedMilliseconds) / (logInfo.TotalPeriodInfo.CallsCount + 1);
            logInfo.TotalPeriodInfo.SumElapsedMs = logInfo.TotalPeriodInfo.SumElapsedMs + elapsedMilliseconds;
            logInfo.TotalPeriodInfo.CallsCount = logInfo.TotalPeriodInfo.CallsCount + 1;
        }

        /// <summary>
        /// The stopwatch spans the whole delegate chain, so a message's time includes every handler
        /// and the dispatch. A send with no handlers is still counted, at about 0 ms. If any
        /// handler throws, the error is logged and rethrown and this send is not recorded.
        /// </summary>
        public static void SendMessage<TMessage>(TMessage data)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                var action = MessageHandlers<TMessage>.Handlers;
                if (action != null)
                {
                    action(data);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("TotalCommunicator.SendMessage : Ошибка исполнения обработчика " + typeof(TMessage), ex);
                throw;
            }

            lock (Lock)
            {
                if (!MessagesLogInfo.ContainsKey(typeof(TMessage)))
                {
                    MessagesLogInfo[typeof(TMessage)] = new GlobalLogInfo();
                }
                AddLogInfo(MessagesLogInfo[typeof(TMessage)], stopwatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Sends a new instance built with the parameterless constructor.
        /// </summary>
        public static void SendMessage<TMessage>() where TMessage : new()
        {
            SendMessage(new TMessage());
        }

        /// <summary>
        /// Dispatches on the runtime type, reaching handlers registered for that concrete type.
        /// Single finds the generic SendMessage because the other overload takes no parameters;
        /// another public one-parameter SendMessage would make it throw. Handler exceptions arrive
        /// wrapped in TargetInvocationException, and a null message fails at GetType.
        /// </summary>
        public static void SendMessageDynamic(object message)
        {
            typeof(TotalCommunicator)
                .GetMethods()
                .Single(x => x.Name == "SendMessage" && x.GetParameters().Length == 1)
                .MakeGenericMethod(message.GetType())
                .Invoke(null, new[] { message });
        }

        /// <summary>
        /// Dispatches on the static TMessage, unlike SendMessageDynamic, and only when
        /// ConditionToSend is true.
        /// </summary>
        public static void SendMessageOnCondition<TMessage>(TMessage message) where TMessage : IConditionalMessage
        {
            if (message.ConditionToSend)
                SendMessage(message);
        }

        public static void RegisterMessageHandlers(Type[] handlerTypes)
        {
            var handlerInterfaceName = typeof(IMessageHandler<>).Name;
            var registerMethodInfo = typeof(TotalCommunicator).GetMethod("RegisterHandler");
            // Abstract types, which include interfaces, and open generic types are skipped because
            // they cannot be instantiated.
            var concreteHandlerTypes = handlerTypes.Where(a => !a.IsAbstract && !a.ContainsGenericParameters);
            foreach (Type type in concreteHandlerTypes)
            {
                // Interfaces match on their simple name, IMessageHandler`1, and one instance is
                // registered for each message type it handles. Each type needs a public
                // parameterless constructor for Activator.CreateInstance.
                var messageTypes = type.GetInterfaces().Where(x => x.Name == handlerInterfaceName).Select(x => x.GetGenericArguments()[0]);
                // An instance is created even for a type with no matching interface, and all of
                // its registrations share it.
                var handler = Activator.CreateInstance(type);
                foreach (var messageType in messageTypes)
                    registerMethodInfo.MakeGenericMethod(messageType).Invoke(null, new[] { handler });
            }
        }

        /// <summary>
        /// Each closed generic type has its own static field, so every message type gets a separate
        /// delegate chain found with no lookup; the field stays null until its first registration.
        /// </summary>
        private static class MessageHandlers<TMessage>
        {
            public static Action<TMessage> Handlers;
        }
    }
}
