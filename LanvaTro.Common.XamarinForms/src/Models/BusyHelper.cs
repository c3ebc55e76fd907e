/*
 * Provides a busy indicator entry whose properties raise change notifications and that attaches
 * itself to BusyManager's model for one context key. SetText updates the status text, state,
 * cancel button and close delay while the work runs. CancelSpinner or disposal removes the helper
 * from its model, after _delayCloseBy milliseconds on a delayed continuation.
 */
using System;
using System.Threading.Tasks;

namespace LanvaTro.Common.XamarinForms.Models
{
    public class BusyHelper : ChangeTracking.PropertyChangedBase
    {
        private readonly string _context;
        private BusyManager _manager;
        private int _delayCloseBy;

        /// <summary>
        /// Registers immediately. The manager's indexer creates the context's model if none exists
        /// yet.
        /// </summary>
        public BusyHelper(BusyManager manager, string context, string busyText, bool showCancelButton = false)
        {
            ShowCancelButton = showCancelButton;
            BusyText = busyText;
            _manager = manager;
            _context = context;
            _manager[context].SetHelper(this);
        }

        public string Context => _context;

        public bool ShowCancelButton
        {
            get => Get();
            set => Set(value);
        }

        public string BusyText
        {
            get => Get();
            set => Set(value);
        }
        public ActivityState ActivityState
        {
            // Reads as Running until a value is set.
            get => Get(() => ActivityState.Running);
            set => Set(value);
        }

        public void CancelSpinner()
        {
            // Clears any pending delay so removal does not wait.
            _delayCloseBy = 0;
            Dispose(true);
        }

        public void SetText(string busyText, ActivityState activityState, int delayClose=0, bool showCancelButton=false)
        {
            try
            {
                ActivityState = activityState;
                BusyText = busyText;
                // delayClose is in milliseconds and only takes effect at disposal. For example,
                // SetText("Done", state, 1500) keeps the indicator for 1.5 s after Dispose.
                _delayCloseBy = delayClose;
                ShowCancelButton = showCancelButton;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("SetText error: " + ex.ToString());
            }


        }

        protected override void Dispose(bool disposing)
        {
            // Removal and base disposal both run inside the continuation, so Dispose returns
            // before either happens. base.Dispose runs even when disposing is false.
            Task.Delay(_delayCloseBy).ContinueWith(x =>
            {
                if (disposing)
                {
                    System.Console.WriteLine($"Disposing BusyHelper. Is _manager null: {_manager == null} or is _context null or empty: {_context.IsNullOrEmpty()}");
                    _manager[_context].RemoveHelper(this);
                    _manager = null;
                }
                base.Dispose(disposing);
            });
        }
    }
}
