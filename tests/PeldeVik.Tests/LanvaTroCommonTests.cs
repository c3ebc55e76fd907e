/*
 * Exercises the shared library's building blocks without the app. ExecutionBroker is tested on
 * results, retries, confirmation, cancellation and gathered errors. Further tests cover event
 * delivery, change tracking with undo and revert, validation rules and AsyncCommand.
 * RecordingDisplay stands in for both the user display and the translation service, so every error
 * reported to the user can be inspected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.ChangeTracking;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using LanvaTro.Common.I18N;
using LanvaTro.Common.Models;
using LanvaTro.Common.MVVM;
using LanvaTro.Common.UserInteraction;
using LanvaTro.Common.Validation;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace PeldeVik.Tests
{
    /// <summary>
    /// AreYouSure always answers with Sure. Translate hands the text back unchanged.
    /// </summary>
    public class RecordingDisplay : IUserDisplayService, ITranslationService
    {
        public List<string> Errors { get; } = new List<string>();
        public bool Sure { get; set; } = true;
        public bool AreYouSure(object parentViewModel, string message) => Sure;
        /// <summary>
        /// With a null message the exception's own text is recorded, which is how "boom" ends up in
        /// Errors.
        /// </summary>
        public void ShowError(object parentViewModel, string Message, Exception ex) => Errors.Add(Message ?? ex.Message);
        public string Translate(string inStr) => inStr;
        public Task<string> TranslateAsync(string inStr) => Task.FromResult(inStr);
    }

    /// <summary>A connectivity check during which the caller cancels its work.</summary>
    public class CancelledWhileChecking : INetworkConnectivityService
    {
        /// <summary>
        /// A public field so a test can swap in a fresh source once this one has been cancelled.
        /// </summary>
        public CancellationTokenSource Source = new CancellationTokenSource();
        public bool IsConnected => true;
        /// <summary>
        /// Cancels the caller's token during the check and still reports the device as connected,
        /// so only the cancellation can stop the work.
        /// </summary>
        public Task<bool> PerformConnectivityCheck(bool allowUserPrompts, CancellationToken cToken = default) { Source.Cancel(); return Task.FromResult(true); }
    }

    public class LanvaTroCommonTests
    {
        /// <summary>
        /// No connectivity service is given, so these brokers run their work without a connectivity
        /// check.
        /// </summary>
        private static ExecutionBroker NewBroker(RecordingDisplay display) => new ExecutionBroker(display, display, NullLoggerFactory.Instance);

        [Fact]
        public async Task ExecutionBroker_RunsWork_AndReportsItsError()
        {
            var display = new RecordingDisplay();
            var broker = NewBroker(display);

            var ok = await broker.TryExecute(() => Task.FromResult(42));
            Assert.True(ok.IsSuccess);
            Assert.Equal(42, ok.Content);
            // Displaying the result of successful work shows nothing, so Errors stays empty.
            ok.DisplayErrorToUser(this, e => e.Message);
            Assert.Empty(display.Errors);

            var failed = await broker.TryBackgroundExecute<int>(() => throw new InvalidOperationException("boom"));
            Assert.True(failed.IsError);
            failed.DisplayErrorToUser(this);
            Assert.Equal(new[] { "boom" }, display.Errors);
            Assert.Throws<InvalidOperationException>(() => failed.EnsureSuccessfullResult());
        }

        [Fact]
        public async Task ExecutionBroker_RetriesUntilAnAttemptSucceeds_AndSkipsWorkTheUserDeclines()
        {
            var display = new RecordingDisplay();
            var broker = NewBroker(display);
            var attempts = 0;
            // Traced: attempt 1 (1 < 3) throws, attempt 2 throws, attempt 3 (3 < 3 is false)
            // returns 3; the 3 passed in lets exactly enough attempts run.
            var resp = await broker.TryExecute(() => ++attempts < 3 ? throw new Exception("again") : Task.FromResult(attempts), 3);
            Assert.True(resp.IsSuccess);
            Assert.Equal(3, resp.Content);

            display.Sure = false;
            var ran = false;
            // With Sure false the confirmation is declined, so the work never starts and
            // DidExecute is false.
            var declined = await broker.AreYouSureTryExecute(this, "sure?", () => { ran = true; return Task.CompletedTask; });
            Assert.False(declined.DidExecute);
            Assert.False(ran);
        }

        [Fact]
        public async Task ExecutionBroker_ConfirmedWorkIsNotRunOnceTheCallerCancelsIt()
        {
            var display = new RecordingDisplay();
            var connectivity = new CancelledWhileChecking();
            var broker = new ExecutionBroker(display, display, NullLoggerFactory.Instance, connectivity);
            var runs = 0;
            // The token is cancelled inside the connectivity check, so the confirmed work never
            // runs and the result carries a TaskCanceledException.
            var once = await broker.AreYouSureTryExecute(this, "sure?", () => { runs++; return Task.CompletedTask; }, cToken: connectivity.Source.Token);
            // The first source is already cancelled, so a new one gives the retrying call a live
            // token until its own check cancels it.
            connectivity.Source = new CancellationTokenSource();
            var retried = await broker.AreYouSureTryExecute(this, "sure?", () => { runs++; return Task.CompletedTask; }, 3, cToken: connectivity.Source.Token);
            Assert.Equal(0, runs);
            Assert.IsType<TaskCanceledException>(once.Exception);
            Assert.IsType<TaskCanceledException>(retried.Exception);
        }

        [Fact]
        public async Task TransactionBroker_GathersEveryErrorOfItsWork()
        {
            var display = new RecordingDisplay();
            var tx = NewBroker(display).GetTransactionExecutionBroker();
            await tx.TryExecute(() => throw new Exception("first"));
            await tx.TryExecute(() => Task.CompletedTask);
            await tx.TryExecute(() => throw new Exception("second"));
            // The cast to Func<Exception, Task> picks the overload that takes an error handler,
            // and passes null as that handler.
            await tx.AreYouSureTryExecute<int>(this, "sure?", () => throw new Exception("confirmed"), (Func<Exception, Task>)null);
            // The transaction broker's calls are awaited together here before their errors are
            // read.
            await tx.WhenAll();
            Assert.True(tx.HasErrors);
            var ex = Assert.Throws<AggregateException>(() => tx.EnsureSuccessfullResult());
            // Four pieces of work ran and three threw ("first", "second" and "confirmed"), so the
            // aggregate holds three exceptions.
            Assert.Equal(3, ex.InnerExceptions.Count);
        }

        public class Ping { }
        public class Pong { }
        /// <summary>
        /// Handles Ping only, so publishing Pong has no handler to reach.
        /// </summary>
        public class Listener : IHandleEvent<Ping>
        {
            public int Count;
            public Task HandleEvent(Ping eventData) { Count++; return Task.CompletedTask; }
        }

        [Fact]
        public async Task EventAggregator_DeliversToSubscribersOfThatEventOnly()
        {
            var aggregator = new EventAggregatorService();
            var listener = new Listener();
            aggregator.Subscribe(listener);
            await aggregator.PublishAsync(new Ping());
            await aggregator.PublishAsync(new Pong());
            Assert.Equal(1, listener.Count);

            aggregator.UnSubscribe(listener);
            await aggregator.PublishAsync(new Ping());
            Assert.Equal(1, listener.Count);
        }

        public class Person : ValidationPropertyChangedBase
        {
            public string Name { get => get(); set => set(value); }
            /// <summary>
            /// The factory gives Age its value of 0 before it is ever set.
            /// </summary>
            public int Age { get => get(() => 0); set => set(value); }
        }

        [Fact]
        public void PropertyChangedBase_TracksChanges_UndoesAndReverts()
        {
            var person = new Person { Name = "Ann", Age = 30 };
            // The current values become the baseline that IsDirty and RevertAllToOriginalValues
            // compare against.
            person.MarkCurrentValuesAsOriginalValues();
            Assert.False(person.IsDirty);

            var changed = new List<string>();
            person.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            person.Name = "Bob";
            person.Age = 31;
            Assert.True(person.IsDirty);
            Assert.Contains("Name", changed);

            // Setting the same value again does not count as a change, since the undo below
            // reverts Age, the last real change, and raises only "Age".
            person.Name = "Bob";
            changed.Clear();
            person.UndoLastChange();
            Assert.Equal(30, person.Age);
            Assert.Equal("Bob", person.Name);
            Assert.Equal(new[] { "Age" }, changed);

            changed.Clear();
            person.NotifyPropertiesChanged();
            Assert.Contains("Name", changed);
            Assert.Contains("Age", changed);

            // Reverting goes back to the baseline, so the change to Name and the undone change to
            // Age are both dropped.
            person.RevertAllToOriginalValues();
            Assert.Equal("Ann", person.Name);
            Assert.False(person.IsDirty);

            var dictionary = new LanvaTroDictionary<string, int>();
            dictionary.Add("pallets", 4);
            dictionary.ClearDirtyFlags();
            Assert.False(dictionary.IsDirty);
            // Clearing a dictionary that was just marked clean makes it dirty again.
            dictionary.Clear();
            Assert.True(dictionary.IsDirty);
        }

        [Fact]
        public void ValidationRule_FollowsThePropertyAndReportsItsError()
        {
            var person = new Person { Name = "" };
            // The rule follows Name through the binding, and disposing it at the end of the using
            // block ends that.
            using (new PropertyValidationRule(new PropertyValidationBinding(person, nameof(Person.Name)), () => "Name is required", () => !string.IsNullOrEmpty(person.Name)))
            {
                // The rule is checked at once, so the empty Name already counts as an error before
                // any change.
                Assert.True(person.HasErrors);
                Assert.Equal(new[] { "Name is required" }, person.GetErrors(nameof(Person.Name)));

                // Setting Name checks the rule again and clears its error.
                person.Name = "Ann";
                Assert.False(person.HasErrors);
                Assert.Empty(person.GetErrors(nameof(Person.Name)));
            }
        }

        [Fact]
        public async Task AsyncCommand_RunsOnlyWhenItCan_AndHandsErrorsToItsHandler()
        {
            var runs = 0;
            var allowed = false;
            // The canExecute lambda reads allowed each time, so the first run is skipped and the
            // second one runs.
            var command = new AsyncCommand(() => { runs++; return Task.CompletedTask; }, () => allowed);
            await command.ExecuteAsync();
            Assert.Equal(0, runs);
            allowed = true;
            await command.ExecuteAsync();
            Assert.Equal(1, runs);
            // Built without a canExecute, the command can run for any parameter, null included.
            Assert.True(((System.Windows.Input.ICommand)new AsyncCommand<int>(p => Task.CompletedTask)).CanExecute(null));

            var handled = new TaskCompletionSource<Exception>();
            System.Windows.Input.ICommand failing = new AsyncCommand<string>(p => throw new Exception(p), errorHandler: new TaskErrorHandler(e => handled.SetResult(e)));
            // Execute through ICommand returns nothing to await, so the test waits on the
            // handler's TaskCompletionSource instead.
            failing.Execute("bad");
            // The exception raised from the parameter reaches the error handler with "bad" as its
            // message.
            Assert.Equal("bad", (await handled.Task).Message);
        }
    }
}
