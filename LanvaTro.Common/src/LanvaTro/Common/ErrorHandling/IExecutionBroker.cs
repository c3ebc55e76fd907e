/*
 * Declares how actions are run with error handling. An execution broker runs an awaited action and
 * wraps its outcome in a CommBrokerResponse. It can do so after an are-you-sure prompt, in the
 * background, or with a retry count. A transaction broker extends it with errors that can be shown
 * to the user or enforced. Also declares a transaction response and a network connectivity check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaTro.Common.ErrorHandling
{
    public interface IExecutionBroker
    {
        /// <summary>
        /// Besides the action, the AreYouSure overloads take a parent view model and a prompt
        /// message.
        /// </summary>
        Task<CommBrokerResponse<T>> AreYouSureTryExecute<T>(object parentViewModel, string message, Func<Task<T>> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse> AreYouSureTryExecute(object parentViewModel, string message, Func<Task> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        /// <summary>
        /// Only this retrying overload gives attemptRetryCount a default (1). Every other retrying
        /// overload requires the count.
        /// </summary>
        Task<CommBrokerResponse<T>> AreYouSureTryExecute<T>(object parentViewModel, string message, Func<Task<T>> action, int attemptRetryCount = 1, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse> AreYouSureTryExecute(object parentViewModel, string message, Func<Task> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        /// <summary>
        /// The returned broker is itself an IExecutionBroker, so it offers the same execute
        /// methods.
        /// </summary>
        ITransactionExecutionBroker GetTransactionExecutionBroker();
        Task<CommBrokerResponse<T>> TryBackgroundExecute<T>(Func<Task<T>> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse<T>> TryBackgroundExecute<T>(Func<Task<T>> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse> TryBackgroundExecute(Func<Task> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse> TryBackgroundExecute(Func<Task> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse<T>> TryExecute<T>(Func<Task<T>> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse<T>> TryExecute<T>(Func<Task<T>> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse> TryExecute(Func<Task> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
        Task<CommBrokerResponse> TryExecute(Func<Task> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default);
    }

    /// <summary>
    /// Its display and ensure methods return the broker itself, so calls can be chained. WhenAll
    /// returns the broker as a task.
    /// </summary>
    public interface ITransactionExecutionBroker : IExecutionBroker
    {
        bool HasErrors { get; }
        ITransactionExecutionBroker DisplayErrorsToUser(object parentViewModel, Func<AggregateException, string> getMessage);
        ITransactionExecutionBroker DisplayErrorsToUser(object parentViewModel, string message = null);
        ITransactionExecutionBroker EnsureSuccessfullResult(string message = null);
        Task<ITransactionExecutionBroker> WhenAll();
    }

    /// <summary>
    /// Pairs an error flag with its exception.
    /// </summary>
    public interface IBrokerTransactionResponse
    {
        bool IsError { get; }
        Exception Exception { get; }
    }

    public interface INetworkConnectivityService
    {
        bool IsConnected { get; }
        /// <summary>
        /// Besides IsConnected, offers an awaited check that takes an allowUserPrompts flag and an
        /// optional cancellation token.
        /// </summary>
        Task<bool> PerformConnectivityCheck(bool allowUserPrompts, CancellationToken cToken = default);
    }
}
