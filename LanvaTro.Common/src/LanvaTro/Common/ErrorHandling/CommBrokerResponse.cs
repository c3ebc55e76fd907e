/*
 * Wraps the outcome of a broker call: whether it ran, whether it failed, and the exception that
 * caused the failure. Its methods return the same instance, so a caller can chain them. A typical
 * chain shows the error through the injected IUserDisplayService and then calls
 * EnsureSuccessfullResult to rethrow it. On success, each method just returns the instance.
 */
using LanvaTro.Common.UserInteraction;
using System;
using System.Runtime.ExceptionServices;

namespace LanvaTro.Common.ErrorHandling
{
    public class CommBrokerResponse : IDisposable, IBrokerTransactionResponse
    {
        private readonly IUserDisplayService _displayErrorService;

        #region Constructor
        public CommBrokerResponse(IUserDisplayService displayErrorService, bool isError = false, System.Exception exception = null, bool didExecute = true)
        {
            DidExecute = didExecute;

            IsError = isError;
            Exception = exception;
            _displayErrorService = displayErrorService;
        }
        #endregion

        #region Public Properties
        public bool DidExecute { get; private set; }

        public Exception Exception { get; private set; }
        public bool IsError { get; private set; }

        public bool IsSuccess => !IsError;

        #endregion

        /// <summary>
        /// The getMessage delegate runs only when IsError is true, so it never sees a null
        /// Exception on a successful response. Its result is passed to the string overload below.
        /// </summary>
        public CommBrokerResponse DisplayErrorToUser(object parentViewModel, Func<Exception, string> getMessage)
        {
            return IsError ? DisplayErrorToUser(parentViewModel, getMessage.Invoke(Exception)) : this;
        }

        public CommBrokerResponse DisplayErrorToUser(object parentViewModel, string message = null)
        {
            if (IsError)
            {
                _displayErrorService.ShowError(parentViewModel, message, Exception);
            }

            return this;
        }

        /// <summary>
        /// Only the exception reference is dropped. IsError, IsSuccess and DidExecute keep their
        /// values after Dispose.
        /// </summary>
        public void Dispose()
        {
            Exception = null;
        }

        /// <summary>
        /// ExceptionDispatchInfo rethrows the stored exception with its original stack trace kept,
        /// which a plain throw statement would not do.
        /// </summary>
        public CommBrokerResponse EnsureSuccessfullResult()
        {
            if (IsError) ExceptionDispatchInfo.Capture(Exception).Throw();
            return this;
        }
    }
}
