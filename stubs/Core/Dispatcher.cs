// Stand-in for Silverlight's UI thread (System.Windows.Threading): one thread runs the
// dispatcher's work, timer ticks and await continuations, as on the phone.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private volatile bool _busy;

        internal Dispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            _thread.Start();
        }

        internal static Dispatcher Current { get; set; }

        // Told of an exception that escaped the app's code on this thread.
        internal event Action<Exception> UnhandledException;

        internal bool IsIdle
        {
            get { return _queue.Count == 0 && !_busy; }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        /// <summary>
        /// Silverlight's BeginInvoke returns a DispatcherOperation; this one returns nothing, and
        /// once Shutdown has completed adding, the action is dropped without an error.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            if (!_queue.IsAddingCompleted)
                _queue.Add(a);
        }

        // Runs the action on this thread and waits for it; its exception is thrown here.
        internal void Invoke(Action a)
        {
            if (CheckAccess())
            {
                a();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        a();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new System.Reflection.TargetInvocationException(error);
        }

        internal void Shutdown()
        {
            _queue.CompleteAdding();
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                _busy = true;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // An exception from a queued action goes only to this event, and the loop then
                    // carries on. With no handler attached, the exception is lost, whereas
                    // Silverlight sends it to Application.UnhandledException.
                    if (UnhandledException != null)
                        UnhandledException(ex);
                }
                _busy = false;
            }
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            _dispatcher.Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    // Ticks on the UI thread of the dispatcher it was made on; its clock is a thread of its own,
    // so a busy thread pool delays no tick.
    public class DispatcherTimer
    {
        private readonly Dispatcher _dispatcher = Dispatcher.Current;
        private object _run;
        private int _tickPending;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return _run != null; }
        }

        public event EventHandler Tick;

        public void Start()
        {
            var run = _run = new object();
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(Interval);
                    if (_run != run)
                        return;
                    Post();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _run = null;
        }

        private void Post()
        {
            if (Interlocked.Exchange(ref _tickPending, 1) == 1)
                return;
            _dispatcher.BeginInvoke(() =>
            {
                _tickPending = 0;
                if (_run != null && Tick != null)
                    Tick(this, EventArgs.Empty);
            });
        }
    }
}
