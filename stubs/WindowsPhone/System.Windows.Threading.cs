/*
 * Stand-in for the Windows Phone 7 SDK's System.Windows.Threading: the UI thread's work queue, which
 * the phone (or a test) runs, and a timer that ticks on it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        /// <summary>
        /// The UI thread's loop: runs queued work on the calling thread until done says so (true) or
        /// the time is up (false).
        /// </summary>
        internal bool Run(Func<bool> done, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!done())
            {
                TimeSpan left = end - DateTime.UtcNow;
                Action action;
                if (left <= TimeSpan.Zero)
                    return false;
                if (queue.TryTake(out action, left))
                    action();
            }
            return true;
        }
    }

    public class DispatcherTimer
    {
        // Ticks go to the dispatcher of the deployment that created the timer.
        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer started = null;
            started = new Timer(_ => dispatcher.BeginInvoke(() =>
            {
                // A tick queued before Stop, or before a later Start, is dropped.
                if (timer == started && Tick != null)
                    Tick(this, EventArgs.Empty);
            }));
            timer = started;
            started.Change(Interval, Interval);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }
    }
}
