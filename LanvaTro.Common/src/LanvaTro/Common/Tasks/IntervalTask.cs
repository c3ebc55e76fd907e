/*
 * Runs an asynchronous action repeatedly on a System.Timers.Timer, which stays stopped until
 * StartTimer is called and then fires on the thread pool. PerformActionNow runs the action at
 * once. Each run is started but not awaited, so a run that takes longer than the interval overlaps
 * the next one. The setter-style methods return this for chaining.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

namespace LanvaTro.Common.Tasks
{
    public class IntervalTask : IDisposable
    {
        private readonly Func<Task> _action;
        private Timer _timer;


        #region Constructors

        public IntervalTask(TimeSpan interval, Func<Task> action)
        {
            // A null action is rejected here, so the handlers can invoke _action without a check.
            if (action == null)
                throw new Exception("Action must contain a value");

            _action = action;
            _timer = new Timer(interval.TotalMilliseconds);
            _timer.Elapsed += _timer_Elapsed;
        }

        #endregion Constructors


        #region Properties

        public bool IsDisposed { get; private set; }

        #endregion Properties


        #region IDisposable

        public void Dispose()
        {
            if (_timer.IsNull())
                return;

            // IsDisposed turns repeat calls into no-ops; the timer is stopped before it is
            // disposed and dropped.
            if (IsDisposed == false)
            {
                IsDisposed = true;
                _timer?.Stop();
                _timer?.Dispose();
                _timer = null;
            }
        }

        #endregion IDisposable


        #region Methods

        public IntervalTask PerformActionNow()
        {
            _action().FireAndForgetSafeAsync();
            return this;
        }

        public IntervalTask SetInterval(TimeSpan interval)
        {
            _timer.Interval = interval.TotalMilliseconds;
            return this;
        }

        public IntervalTask StartTimer()
        {
            _timer.Start();
            return this;
        }

        public IntervalTask StopTimer()
        {
            _timer.Stop();
            return this;
        }

        #endregion Methods


        #region Event Handlers

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _action().FireAndForgetSafeAsync();
        }

        #endregion Event Handlers
    }
}
