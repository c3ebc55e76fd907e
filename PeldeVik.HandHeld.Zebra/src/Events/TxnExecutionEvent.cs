/*
 * Immutable message with an executing flag, display text and a CancellationTokenSource, which a
 * receiver can use to cancel the running work.
 */
using LanvaTro.Common.Models;
using PeldeVik.HandHeld.Zebra.Models;
using System.Threading;

namespace PeldeVik.HandHeld.Zebra.Events
{
    public class TxnExecutionEvent
    {
        public TxnExecutionEvent(bool isExecuting, string displayText, CancellationTokenSource token)
        {
            IsExecuting = isExecuting;
            DisplayText = displayText;
            TokenSource = token;
        }

        public bool IsExecuting { get; }
        public string DisplayText { get; }
        public CancellationTokenSource TokenSource { get; }
    }
}
