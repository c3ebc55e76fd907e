/*
 * Runs caller-supplied asynchronous actions and turns their outcome into a response object instead
 * of a thrown exception. Each TryExecute variant checks the cancellation token, asks the optional
 * connectivity service whether the network is reachable, times the action inside a SystemMetrics
 * scope and wraps the result. Failures are logged, optionally passed to a custom handler, and
 * returned as error responses. The retry variants repeat the attempt up to a count, the background
 * variants start the same work through Task.Run, and the AreYouSure variants first ask the user to
 * confirm.
 */
using LanvaTro.Common.I18N;
using LanvaTro.Common.Metrics;
using LanvaTro.Common.UserInteraction;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanvaTro.Common.ErrorHandling
{
    public class ExecutionBroker : IExecutionBroker
    {
        #region fields

        /// <summary>
        /// May be null when the three-argument constructor is used; every connectivity check below
        /// then counts as online.
        /// </summary>
        private readonly INetworkConnectivityService _networkConnectivity;
        private readonly ITranslationService _translationService;

        #endregion

        protected readonly IUserDisplayService DisplayErrorService;
        protected readonly ILogger Logger;
        protected readonly ILoggerFactory LoggerFactory;


        #region constructors
        public ExecutionBroker(IUserDisplayService displayErrorService, ITranslationService translationService, ILoggerFactory loggerFactory) : this(displayErrorService, translationService, loggerFactory, null) { }
        
        public ExecutionBroker(IUserDisplayService displayErrorService, ITranslationService translationService, ILoggerFactory loggerFactory, INetworkConnectivityService networkConnectivity)
        {
            _networkConnectivity = networkConnectivity;
            DisplayErrorService = displayErrorService;
            _translationService = translationService;
            LoggerFactory = loggerFactory;
            // The logger is created once here, and LoggerFactory is also kept so
            // GetTransactionExecutionBroker can hand it on.
            Logger = loggerFactory.CreateLogger<ExecutionBroker>();
        }

        #endregion
        #region overloads
        /// <summary>
        /// Asks the user through AreYouSure first, and on confirmation delegates to the
        /// single-attempt TryExecute; the token is only consulted after the prompt returns.
        /// </summary>
        public virtual Task<CommBrokerResponse<T>> AreYouSureTryExecute<T>(object parentViewModel, string message,
            Func<Task<T>> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            var sure = DisplayErrorService.AreYouSure(parentViewModel, message);
            if (sure)
            {
                if (cToken.IsCancellationRequested)
                {
                    return Task.FromResult(GetCancelledResponse<T>());
                }

                return TryExecute(action, onErrorCustomHandler, allowUserPrompts, cToken);
            }

            // A declined prompt is not an error: IsError is false and DidExecute is false, so
            // callers tell it apart from success by DidExecute.
            return Task.FromResult(new CommBrokerResponse<T>(DisplayErrorService, default, didExecute: false));
        }


        public virtual Task<CommBrokerResponse> AreYouSureTryExecute(object parentViewModel, string message,
            Func<Task> action, Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            var sure = DisplayErrorService.AreYouSure(parentViewModel, message);
            if (sure)
            {
                if (cToken.IsCancellationRequested)
                {
                    return Task.FromResult(GetCancelledResponse());
                }

                return TryExecute(action, onErrorCustomHandler, allowUserPrompts, cToken);
            }

            return Task.FromResult(new CommBrokerResponse(DisplayErrorService, false, null, false));
        }

        /// <summary>
        /// The confirmation is asked once, and only the action, not the prompt, is repeated up to
        /// attemptRetryCount times.
        /// </summary>
        public virtual Task<CommBrokerResponse<T>> AreYouSureTryExecute<T>(object parentViewModel, string message,
            Func<Task<T>> action, int attemptRetryCount = 1, Func<Exception, Task> onErrorCustomHandler = null,
            bool allowUserPrompts = true, CancellationToken cToken = default)
        {
            var sure = DisplayErrorService.AreYouSure(parentViewModel, message);
            if (sure)
            {
                if (cToken.IsCancellationRequested)
                {
                    return Task.FromResult(GetCancelledResponse<T>());
                }

                return TryExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
            }

            return Task.FromResult(new CommBrokerResponse<T>(DisplayErrorService, default, didExecute: false));
        }


        /// <summary>
        /// Unlike the generic retry variant, attemptRetryCount has no default here, so callers must
        /// pass it explicitly.
        /// </summary>
        public virtual Task<CommBrokerResponse> AreYouSureTryExecute(object parentViewModel, string message,
            Func<Task> action, int attemptRetryCount, Func<Exception, Task> onErrorCustomHandler = null,
            bool allowUserPrompts = true, CancellationToken cToken = default)
        {
            var sure = DisplayErrorService.AreYouSure(parentViewModel, message);
            if (sure)
            {
                if (cToken.IsCancellationRequested)
                {
                    return Task.FromResult(GetCancelledResponse());
                }

                return TryExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken);
            }

            return Task.FromResult(new CommBrokerResponse(DisplayErrorService, false, null, false));
        }


        /// <summary>
        /// Each call creates a new TransactionExecutionBroker that shares this broker's display,
        /// translation and logging services; the connectivity service is not passed on.
        /// </summary>
        public ITransactionExecutionBroker GetTransactionExecutionBroker()
        {
            return new TransactionExecutionBroker(DisplayErrorService, _translationService, LoggerFactory);
        }

        /// <summary>
        /// Task.Run starts the same TryExecute on the thread pool, so the connectivity check and
        /// the action's synchronous start do not run on the caller's context; the returned task is
        /// the unwrapped inner one.
        /// </summary>
        public virtual Task<CommBrokerResponse<T>> TryBackgroundExecute<T>(Func<Task<T>> action,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            return Task.Run(() => TryExecute(action, onErrorCustomHandler, allowUserPrompts, cToken));
        }

        public virtual Task<CommBrokerResponse<T>> TryBackgroundExecute<T>(Func<Task<T>> action, int attemptRetryCount,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            return Task.Run(() => TryExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken));
        }


        public virtual Task<CommBrokerResponse> TryBackgroundExecute(Func<Task> action,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            return Task.Run(() => TryExecute(action, onErrorCustomHandler, allowUserPrompts, cToken));
               
        }

        public virtual Task<CommBrokerResponse> TryBackgroundExecute(Func<Task> action, int attemptRetryCount,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            return Task.Run(() => TryExecute(action, attemptRetryCount, onErrorCustomHandler, allowUserPrompts, cToken));
        }

        /// <summary>
        /// Single attempt. The inner catch logs the failure at error level and rethrows, so the
        /// outer catch builds the error response; a failing connectivity check takes the same path.
        /// </summary>
        public virtual async Task<CommBrokerResponse<T>> TryExecute<T>(Func<Task<T>> action,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            try
            {
                CommBrokerResponse<T> ret = null;
                // Checked before any work, so a token cancelled in advance never reaches the
                // connectivity service.
                if (cToken.IsCancellationRequested)
                {
                    return GetCancelledResponse<T>();
                }                

                try
                {
                    Logger.LogDebug("Executing method: " + action.Method.Name);
                    // A null connectivity service yields a completed true task, so the call
                    // proceeds as online; the token is handed to the check as well.
                    var isOnline = await (_networkConnectivity?.PerformConnectivityCheck(allowUserPrompts, cToken) ??
                                          Task.FromResult(true));


                    if (isOnline)
                    {
                        // Checked again because cancellation can arrive while the connectivity
                        // check is awaited; the action itself is never given the token.
                        if (cToken.IsCancellationRequested)
                        {
                            return GetCancelledResponse<T>();
                        }

                        // The SystemMetrics scope covers only the awaited action and is disposed
                        // whether the action succeeds or throws.
                        using (new SystemMetrics(methodName: action.Method.Name ?? "", logger: Logger))
                        {
                            // ConfigureAwait(false) lets the code after this await, including the
                            // response construction, resume on a thread-pool thread rather than
                            // the caller's context.
                            var resp = await action().ConfigureAwait(false);
                            ret = new CommBrokerResponse<T>(DisplayErrorService, resp);
                        }
                    }
                    else
                    {
                        // Being offline is raised as an exception so it flows through the same
                        // logging and error-response path as a failed action.
                        throw new Exception("No Network Connectivity");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Execution failed, MSG: " + ex.Message);
                    throw;

                }

                return ret;
            }
            catch (Exception ex)
            {
                // The handler runs before the error response is built; if the handler itself
                // throws, that exception is not caught and faults the returned task.
                if (onErrorCustomHandler != null)
                {
                    Logger.LogDebug("Error caught Handling it with custom handler");

                    await onErrorCustomHandler(ex).ConfigureAwait(false);


                    return new CommBrokerResponse<T>(DisplayErrorService, default, true, ex);
                }

                Logger.LogDebug("Error caught, Handling it");

                // Without a handler the error is only returned, not shown; callers display it
                // through DisplayErrorToUser on the response.
                return new CommBrokerResponse<T>(DisplayErrorService, default, true, ex);
            }
        }


        /// <summary>
        /// Attempts the action up to attemptRetryCount times with no delay between attempts.
        /// Example with 3: tries goes 0→1, 1→2 and 2→3 over three attempts; after the third failure
        /// tries is 3, which meets the limit, so the exception is rethrown to the outer catch.
        /// </summary>
        public virtual async Task<CommBrokerResponse<T>> TryExecute<T>(Func<Task<T>> action, int attemptRetryCount,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default)
        {
            var tries = 0;
            try
            {
                CommBrokerResponse<T> ret = null;

                // The post-increment compares the old value, so tries counts the attempts started.
                // A count of zero or less skips the loop, and the method returns null.
                while (tries++ < attemptRetryCount)
                {
                    // Cancellation noticed between attempts ends the loop with a cancelled
                    // response instead of another attempt.
                    if (cToken.IsCancellationRequested)
                    {
                       return  GetCancelledResponse<T>();
                    }


                    try
                    {

                        Logger.LogDebug("Executing method: " + action.Method.Name);
                        var isOnline = await (_networkConnectivity?.PerformConnectivityCheck(allowUserPrompts, cToken) ??
                                              Task.FromResult(true));

                        if (isOnline)
                        {
                            if (cToken.IsCancellationRequested)
                            {
                                return GetCancelledResponse<T>();
                            }                            


                            using (new SystemMetrics( methodName: action.Method.Name ?? "", logger: Logger))
                            {
                                var resp = await action().ConfigureAwait(false);


                                ret = new CommBrokerResponse<T>(DisplayErrorService, resp);
                                // A successful attempt leaves the loop, and the using scope is
                                // still disposed on the way out.
                                break;
                            }
                        }
                        else
                        {
                            throw new Exception("No Network Connectivity");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Earlier failures are logged at information level and swallowed so the
                        // loop tries again; only the last failure is rethrown and reaches the
                        // outer catch.
                        if (tries >= attemptRetryCount)
                        {
                            Logger.LogError(ex, "Execution failed, MSG: " + ex.Message);
                            throw;
                        }

                        Logger.LogInformation(ex, "Execution Failed, retrying.  MSG: " + ex.Message);
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                if (onErrorCustomHandler != null)
                {
                    Logger.LogDebug("Error caught Handling it with custom handler");

                    await onErrorCustomHandler(ex).ConfigureAwait(false);


                    return new CommBrokerResponse<T>(DisplayErrorService, default, true, ex);
                }

                Logger.LogDebug("Error caught, Handling it");

                return new CommBrokerResponse<T>(DisplayErrorService, default, true, ex);
            }
        }


        /// <summary>
        /// Non-generic single attempt. Here the SystemMetrics scope also wraps the connectivity
        /// check, so the measured time includes it, unlike in the generic overloads.
        /// </summary>
        public virtual async Task<CommBrokerResponse> TryExecute(Func<Task> action,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true,
            CancellationToken cToken = default)
        {
            try
            {
                CommBrokerResponse ret = null;
                if (cToken.IsCancellationRequested)
                {
                    return GetCancelledResponse();
                }


                try
                {
                    Logger.LogDebug("Executing method: " + action.Method.Name);

                    using (new SystemMetrics( methodName: action.Method.Name ?? "", logger: Logger))
                    {
                        var isOnline = await (_networkConnectivity?.PerformConnectivityCheck(allowUserPrompts, cToken) ??
                                              Task.FromResult(true));


                        if (isOnline)
                        {
                            if (cToken.IsCancellationRequested)
                            {
                                return GetCancelledResponse();
                            }
                            await action().ConfigureAwait(false);

                            ret = new CommBrokerResponse(DisplayErrorService);
                        }
                        else
                        {
                            throw new Exception("No Network Connectivity");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Execution failed, MSG: " + ex.Message);
                    throw;
                }

                return ret;
            }
            catch (Exception ex)
            {
                if (onErrorCustomHandler != null)
                {
                    Logger.LogDebug("Error caught Handling it with custom handler");

                    await onErrorCustomHandler(ex).ConfigureAwait(false);


                    return new CommBrokerResponse(DisplayErrorService, true, ex);
                }

                Logger.LogDebug("Error caught Handling it with IDisplayErrorService");

                return new CommBrokerResponse(DisplayErrorService, true, ex);
            }
        }


        /// <summary>
        /// Non-generic retry loop. Counting and the final rethrow work as in the generic retry
        /// variant, and the timed scope again includes the connectivity check.
        /// </summary>
        public virtual async Task<CommBrokerResponse> TryExecute(Func<Task> action, int attemptRetryCount,
            Func<Exception, Task> onErrorCustomHandler = null, bool allowUserPrompts = true, CancellationToken cToken = default)
        {
            var tries = 0;
            try
            {
                CommBrokerResponse ret = null;

                while (tries++ < attemptRetryCount)
                {
                    if (cToken.IsCancellationRequested)
                    {
                        return GetCancelledResponse();
                    }

                    try
                    {
                        Logger.LogDebug("Executing method: " + action.Method.Name);

                        using (new SystemMetrics( methodName: action.Method.Name ?? "", logger: Logger))
                        {
                            var isOnline = await (_networkConnectivity?.PerformConnectivityCheck(allowUserPrompts, cToken) ??
                                                  Task.FromResult(true));


                            if (isOnline)
                            {
                                if (cToken.IsCancellationRequested)
                                {
                                    return GetCancelledResponse();
                                }
                                await action().ConfigureAwait(false);

                                ret = new CommBrokerResponse(DisplayErrorService);
                                break;
                            }
                            else
                            {
                                throw new Exception("No Network Connectivity");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (tries >= attemptRetryCount)
                        {
                            Logger.LogError(ex, "Execution failed, MSG: " + ex.Message);
                            throw;
                        }

                        Logger.LogInformation(ex, "Execution Failed, retrying.  MSG: " + ex.Message);
                    }
                }

                // Holds a response only after a break on success; it is null when
                // attemptRetryCount is zero or less.
                return ret;
            }
            catch (Exception ex)
            {
                if (onErrorCustomHandler != null)
                {
                    Logger.LogDebug("Error caught Handling it with custom handler");

                    await onErrorCustomHandler(ex).ConfigureAwait(false);


                    return new CommBrokerResponse(DisplayErrorService, true, ex);
                }

                Logger.LogDebug("Error caught Handling it with IDisplayErrorService");

                return new CommBrokerResponse(DisplayErrorService, true, ex);
            }
        }

        #endregion
        #region helper methods
        /// <summary>
        /// Cancellation is reported as an error: IsError is true, the exception is a new
        /// TaskCanceledException and there is no content. DidExecute keeps its default of true.
        /// </summary>
        private CommBrokerResponse<T> GetCancelledResponse<T>()
        {
            return new CommBrokerResponse<T>(DisplayErrorService, default, true, new TaskCanceledException("Task was cancelled"));
        }

        private CommBrokerResponse GetCancelledResponse()
        {
            return new CommBrokerResponse(DisplayErrorService, true, new TaskCanceledException("Task was cancelled"));
        }
        #endregion

    }
}
