using System;
using System.Threading;
using NLog;

namespace Daldenor.Jalsanor.Tools.Timers
{
	/// <summary> Таймер вызывающий метод TimerCallback c заданным интервалом на пуле потоков
	/// Использовать System.Threading.Timer weak reference складывает грабли - не понятно
	/// будет ли жив таймер или нет. Кроме того нет взовожности обрабатывать таймауты последовательно
	/// </summary>
	public class SequentialTimer : IDisposable
	{
	    private readonly Timer _timer;
	    private readonly int _period;
	    private readonly string _name;
	    private readonly Action _triggeringCallback;
	    private readonly Logger _log = LogManager.GetCurrentClassLogger();
	    private bool _isDisposed;

		/// <summary>
		/// Конструктор таймера
		/// </summary>
		/// <param name="triggeringCallback">Метод который должен быть выполнен по таймеру</param>
		/// <param name="name">Имя таймера</param>
		/// <param name="period"> таймаут</param>
		public SequentialTimer(Action triggeringCallback, string name, TimeSpan period) :
			this(triggeringCallback, name, (int)period.TotalMilliseconds) { }

		/// <summary>
		/// Конструктор таймера
		/// </summary>
		/// <param name="triggeringCallback">Метод который должен быть выполнен по таймеру</param>
		/// <param name="name">Имя таймера</param>
		/// <param name="timeout"> таймаут</param>
		public SequentialTimer(Action triggeringCallback, string name, int timeout)
	    {
			_triggeringCallback = triggeringCallback ?? throw new ArgumentNullException("triggeringCallback");
		    _name = name ?? "<empty>";
			_period = timeout;
		    // The due time is the period and the repeat is Infinite, so the timer fires once.
		    // TimerCallback re-arms it after the action returns, so runs never overlap and the
		    // interval counts from the end of one run.
		    _timer = new Timer(TimerCallback, null, _period, Timeout.Infinite);
	    }

	    private void TimerCallback(object state)
	    {
	        // Catching here keeps a failing action from stopping the re-arm below and from
	        // escaping on a thread-pool thread, which would end the process.
	        try
	        {
	            _triggeringCallback.Invoke();
	        }
            catch (Exception ex)
	        {
	            _log.ErrorException("SequentialTimer.TimerCallback Name='" + _name +
	                                "'. Возникла ошибка в работе таймера", ex);
	        }

	        // перезапускам - если объект уже не был заDispose-ен. A Dispose between the check and
	        // Change makes Change throw; the timer then stays stopped, as Dispose meant.
	        if (!_isDisposed)
	        {
	            try
	            {
	                _timer.Change(_period, Timeout.Infinite);
	            }
	            catch (ObjectDisposedException)
	            {
	            }
	        }
	    }

	    private void Dispose(bool isDisposing)
	    {
	        try
	        {
	            if(_isDisposed)
	               return;

	            // Set first so a later Dispose call or the finalizer returns at the check above.
	            _isDisposed = true;
	            _timer?.Dispose();

	            // False only on the finalizer path, when Dispose was never called.
	            if(!isDisposing)
	                _log.Error("SequentialTimer.Dispose Name='" + _name + "'. Метод Dispose() не был вызван вручную!");
	        }
	        catch (Exception ex)
	        {
	            _log.ErrorException("SequentialTimer.Dispose Name='" + _name + "'. Метод Dispose()", ex);
	        }
	    }

		/// <summary> Освобождает используемые ресурсы </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		~SequentialTimer()
	    {
	        Dispose(false);
	    }
    }
}
