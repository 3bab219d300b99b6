using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Daldenor.Jalsanor.Tools.Queues
{
    /// <summary>
    /// Runs a callback for each queued item on a dedicated thread, retrying an item until the
    /// callback returns true; items left at Dispose go to the dispose callback.
    /// </summary>
    public class QueueProcessor<T>: IDisposable
    {
        #region Properties

        //Содержит имя конвертера
        private string Name => string.IsNullOrEmpty(_name) ? "<empty>" : _name;

        //Очередь данных на конвертацию формата файлов
        private readonly ConcurrentQueue<T> _inputQueue = new ConcurrentQueue<T>();

        //Токен отмены 
        private readonly CancellationTokenSource _cancellationTokenSource;

        //Событиее которое сигналиирует о новых данных в очереди
        private readonly ManualResetEventSlim _manualResetEventSource = new ManualResetEventSlim(false);

        //Поток, который обрабатывает очередь
        private readonly Thread _processThread;

        //Признак того что объект уже удалили
        private bool _disposed;

        // Логгер
        private readonly Logger _log;
        //Имя очереди
        private readonly string _name;

        /// <summary>
        /// Метод который вызывает если что-то положили в очередь
        /// </summary>
        private readonly Func<T, bool> _processAction;

        /// <summary>
        /// Метод который используется для освобождения объектов полученных из очереди
        /// </summary>
        private readonly Action<T> _disposeQueueContentAction;

        #endregion

        /// <summary>
        /// Инициализация класса конвертера файлов
        /// </summary>
        /// <param name="processCallback"></param>
        /// <param name="disposeQueueContentCallback"></param>
        /// <param name="name"></param>
        /// <param name="log"></param>
        public QueueProcessor(Func<T, bool> processCallback, Action<T> disposeQueueContentCallback, string name, Logger log)
        {
            _name = name;
            _log = log ?? throw new ArgumentNullException(nameof(log));

            _processAction = processCallback ?? throw new ArgumentNullException(nameof(processCallback));
            _disposeQueueContentAction = disposeQueueContentCallback ?? throw new ArgumentNullException(nameof(disposeQueueContentCallback));
            _cancellationTokenSource = new CancellationTokenSource();

            var token = _cancellationTokenSource.Token;
            // A dedicated thread rather than a pool task, since the loop blocks and sleeps for the
            // whole life of the object.
            _processThread = new Thread(() => QueueProcessThreadProc(token))
            {
                Name = Name + ".QueueProcess",
                Priority = ThreadPriority.Normal
            };
            _processThread.Start();
        }

        /// <summary>
        /// Добавление значения в очередь
        /// </summary>
        /// <param name="data"></param>
        public void Enqueue(T data)
        {
            // Only a check of the flag, not a lock; an item enqueued while Dispose runs may still
            // be accepted.
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(QueueProcessor<T>)); 
            }

            _inputQueue.Enqueue(data);

            //Сигналим о том что в очереди появились данные
            _manualResetEventSource.Set();
        }

        /// <summary>
        /// Поток обработки очереди, работает до запроса отмены
        /// </summary>
        /// <param name="token"></param>
        private void QueueProcessThreadProc(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // The one-second timeout lets the loop re-check cancellation even without a
                    // signal.
                    if (_manualResetEventSource.Wait(1000, token))
                    {
                        // Reset comes before draining, so an Enqueue during the drain sets the
                        // event again and is not lost.
                        _manualResetEventSource.Reset();

                        while (!token.IsCancellationRequested)
                        {
                            //В очереди есть значения для конвертации
                            var successPeek = _inputQueue.TryPeek(out var data);

                            if (!successPeek)
                            {
                                break;
                            }

                            var ok = _processAction(data);
                            if (ok)
                            {
                                _inputQueue.TryDequeue(out var item);
                            }
                            else
                            {
                                // A failed item is retried after 100 ms and blocks every item
                                // behind it until it succeeds or cancellation is requested.
                                Thread.Sleep(100);
                            }
                        }
                    }

                }
                catch (OperationCanceledException)
                {
                    //ушли по отмене
                    break;
                }
                catch (Exception ex)
                {
                    // An exception from the callback drops the head item so that one bad item
                    // cannot fail forever; the event is set again for the items behind it.
                    _log.Error(ex, $"{nameof(QueueProcessor<T>)} Name='{Name}'. Возникла ошибка при обработке очереди.");
                    //Вдруг очередь не смогла удалить сам объект - удалим его здесь
                    try
                    {
                        _inputQueue.TryDequeue(out var item);
                        _manualResetEventSource.Set();
                    }
                    catch (Exception ex2)
                    {
                        _log.Error(ex2, $"{nameof(QueueProcessor<T>)} Name='{Name}'. Возникла ошибка удалении объекта из очереди.");
                    }
                }
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // A second Dispose does nothing, and no item is passed to the dispose callback twice.
            if (_disposed)
            {
                return;
            }

            _cancellationTokenSource.Cancel();
            // Join waits for the callback in progress to end before the token and event are
            // disposed, or the worker could touch disposed objects.
            _processThread.Join();
            _cancellationTokenSource.Dispose();
            _manualResetEventSource.Dispose();

            var exceptions = new List<Exception>();

            // Every remaining item is handed to the dispose callback even if some of them throw;
            // the failures are raised together afterwards.
            while (true)
            {
                var successPeek = _inputQueue.TryDequeue(out var data);

                if (!successPeek)
                {
                    break;
                }

                try
                {
                    _disposeQueueContentAction(data);
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }

            // Set before throwing, so a failed cleanup still marks the object as disposed.
            _disposed = true;

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Данные в очереди конвертация
        /// </summary>
        public bool IsEmpty => _inputQueue.IsEmpty;

        public int Count => _inputQueue.Count;
    }
}
