/*
 * Ties a BusyHelper to a CancellationTokenSource, so cancelling through Cancel, through Dispose or
 * on the token source itself disposes the helper.
 */
using System;
using System.Threading;
using LanvaTro.Common.XamarinForms.Models;

namespace LanvaTro.Common.XamarinForms.Models
{
    public class SpinnerContext : IDisposable
    {
        private CancellationTokenSource _tokenSource;
        public CancellationToken Token => _tokenSource.Token;

        private BusyHelper _busyHelper;

        public string Context => _busyHelper.Context;

        public SpinnerContext(BusyHelper busyHelper, CancellationTokenSource tSource = null)
        {
            _tokenSource = tSource ?? new CancellationTokenSource();
            // Cancelling the source from outside, for example through the tSource passed in, also
            // runs Dispose.
            _tokenSource.Token.Register(() => 
            {
                Dispose();
            });

            _busyHelper = busyHelper;
        }

        public void Cancel()
        {
            // The token callback re-enters Cancel while the source cancels; the null checks and
            // cleared fields keep the helper from being disposed twice.
            _tokenSource?.Cancel();
            _busyHelper?.Dispose();
            _busyHelper = null;
            _tokenSource = null;
        }

        public void Dispose()
        {
            Cancel();
        }

        public void SetDisplayText(string text, bool showCancelButton)
        {
            Console.WriteLine($"Inside SetDisplayText. Is _busyHelper null: {_busyHelper == null}");
            // Marks the activity Running while replacing its text; once cancelled there is no helper to update.
            _busyHelper?.SetText(text, ActivityState.Running, 0, showCancelButton);
        }
    }
}
