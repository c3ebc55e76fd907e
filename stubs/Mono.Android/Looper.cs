// Stand-in for Android's main looper (Android.OS.Looper): one main thread that runs the posted
// work in order, with a SynchronizationContext so that awaits on it come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class Looper : SynchronizationContext
    {
        private static readonly Lazy<Looper> _main = new Lazy<Looper>(() => new Looper());
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper => _main.Value;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread) d(state);
            else Run(() => d(state)).GetAwaiter().GetResult();
        }

        /// <summary>Runs the action on the main thread and completes when it has run.</summary>
        public Task Run(Action action) => Run(() => { action(); return Task.CompletedTask; });

        /// <summary>Runs the function on the main thread and completes when its task completes.</summary>
        public Task Run(Func<Task> function)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async _ =>
            {
                try { await function(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task;
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.Error.WriteLine("Unhandled on main thread: " + ex); }
            }
        }
    }
}
