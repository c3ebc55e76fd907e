/*
 * Runs an action once calls to Debounce have stopped for the given number of milliseconds: each
 * call cancels the one still waiting. The action runs on the main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Services
{
    public class DebounceDispatcher
    {
        private CancellationTokenSource _pending;

        public void Debounce(int interval, Action<object> action, object param)
        {
            _pending?.Cancel();
            var pending = _pending = new CancellationTokenSource();
            Task.Delay(interval, pending.Token).ContinueWith(t =>
            {
                if (!t.IsCanceled)
                    Device.BeginInvokeOnMainThread(() => action(param));
            }, TaskScheduler.Default);
        }
    }
}
