/*
 * Holds the outcome of a brokered call: the value on success, or the caught exception with IsError
 * set, plus whether the call ran at all. The display service it is built with lets a caller show
 * the error later. Each method returns the same instance, so calls can be chained before
 * EnsureSuccessfullResult rethrows.
 */
using System;
using System.Runtime.ExceptionServices;
using LanvaTro.Common.UserInteraction;
using Microsoft.Extensions.Logging;

namespace LanvaTro.Common.ErrorHandling
{
    public class CommBrokerResponse<RespType> : IDisposable, IBrokerTransactionResponse
    {
        
        public CommBrokerResponse(IUserDisplayService displayErrorService, RespType content, bool isError = false, Exception exception = null, bool didExecute = true)
        {
            DidExecute = didExecute;
            Content = content;
            IsError = isError;
            Exception = exception;
            _displayErrorService = displayErrorService;
        }

        #region properties
        public RespType Content { get; private set; }       
        public bool DidExecute { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsError { get; private set; }
        public bool IsSuccess => !IsError;
        #endregion
        #region fields
        private readonly IUserDisplayService _displayErrorService;
        #endregion
        #region public methods
        /// <summary>
        /// getMessage is invoked only when IsError is true; a successful response is returned
        /// untouched.
        /// </summary>
        public CommBrokerResponse<RespType> DisplayErrorToUser(object parentViewModel, Func<Exception, string> getMessage)
        {
            return IsError ? DisplayErrorToUser(parentViewModel, getMessage.Invoke(Exception)) : this;
        }
        public CommBrokerResponse<RespType> DisplayErrorToUser(object parentViewModel, string message = null)
        {
            if (IsError)
            {
                _displayErrorService.ShowError(parentViewModel, message, Exception);
            }
            return this;
        }
        /// <summary>
        /// Only drops the references to the content and exception without disposing them; IsError
        /// and DidExecute keep their values.
        /// </summary>
        public void Dispose()
        {
            Content = default;
            Exception = null;
        }

        public CommBrokerResponse<RespType> EnsureSuccessfullResult()
        {
            if (IsError)
            {
                // Rethrows the stored exception with its original stack trace preserved, instead
                // of a new trace starting here.
                ExceptionDispatchInfo.Capture(Exception).Throw();
            }

            return this;
        }
        #endregion
  
    
    }


}
