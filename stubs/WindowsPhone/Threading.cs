// Stand-in for the Windows Phone 8 platform (Silverlight's UI thread and its timers): one UI thread
// owns every element; the dispatcher hands work to it and the timers tick on it. See README.md.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();

        /// <summary>
        /// Time since the phone started, which the speaker and the lights print.
        /// </summary>
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();

        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;

        private Dispatcher()
        {
            _thread = new Thread(() =>
            {
                foreach (Action work in _work.GetConsumingEnumerable())
                {
                    try
                    {
                        work();
                    }
                    catch (Exception e)
                    {
                        Application.Current?.OnUnhandledException();
                        Console.Error.WriteLine(e);
                    }
                }
            }) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            _work.Add(() => d.DynamicInvoke(args));
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it; what it throws is thrown here.
        /// </summary>
        internal void Invoke(Action action)
        {
            if (CheckAccess())
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }
    }

    public class DispatcherTimer
    {
        private Timer _timer;
        private int _started;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            IsEnabled = true;
            int started = ++_started;
            // A tick that was on its way when the timer stopped or restarted is dropped.
            _timer = new Timer(_ => Dispatcher.UI.BeginInvoke(new Action(() =>
            {
                if (IsEnabled && started == _started) Tick?.Invoke(this, EventArgs.Empty);
            })), null, Interval, Interval);
        }

        public void Stop()
        {
            IsEnabled = false;
            _timer?.Dispose();
            _timer = null;
        }
    }
}
