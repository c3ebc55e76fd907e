/*
 * Wraps an asynchronous delegate as an ICommand, in a parameterless form and in a form that takes
 * TParam. A private flag is set while each run is in progress. During that time CanExecute reports
 * false and a second ExecuteAsync call does nothing until the first one completes. The optional
 * predicate is consulted only when no run is active. ICommand.Execute starts ExecuteAsync without
 * awaiting it and passes the task, along with the optional error handler, to
 * FireAndForgetSafeAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanvaTro.Common.MVVM
{
    public class AsyncCommand : IAsyncCommand
    {
        /// <summary>
        /// Set just before _execute starts and reset in a finally block, so it is true only while a
        /// run is in progress, even if the delegate throws.
        /// </summary>
        private bool _isExecuting;
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly ITaskErrorHandler _errorHandler;

        
        #region Constructors

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, ITaskErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        #endregion Constructors


        #region IAsyncCommand

        public event EventHandler CanExecuteChanged;

        public bool CanExecute()
        {
            // A null predicate counts as true, so a command built with only an execute delegate is
            // enabled whenever it is idle.
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                try
                {
                    _isExecuting = true;
                    await _execute();
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            // Raised after every call, including calls that CanExecute skipped. If _execute
            // throws, the exception leaves the method before this line, but the flag has already
            // been reset.
            RaiseCanExecuteChanged();
        }

        #endregion IAsyncCommand


        #region ICommand

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            ExecuteAsync().FireAndForgetSafeAsync(_errorHandler);
        }

        #endregion ICommand
    }

    public class AsyncCommand<TParam> : IAsyncCommand<TParam>
    {
        private bool _isExecuting;
        private readonly Func<TParam, Task> _execute;
        private readonly Func<TParam, bool> _canExecute;
        private readonly ITaskErrorHandler _errorHandler;

        
        #region Constructors

        public AsyncCommand(Func<TParam, Task> execute, Func<TParam, bool> canExecute = null, ITaskErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        #endregion Constructors


        #region IAsyncCommand

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(TParam parameter)
        {
            return !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);
        }

        public async Task ExecuteAsync(TParam parameter)
        {
            if (CanExecute(parameter))
            {
                try
                {
                    _isExecuting = true;
                    await _execute(parameter);
                }
                finally
                {
                    _isExecuting = false;
                }
            }

            RaiseCanExecuteChanged();
        }

        #endregion IAsyncCommand


        #region ICommand

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            // A null argument is replaced by default(TParam), so for a value type such as int it
            // arrives as 0 instead of failing the unboxing cast. An argument of any other type
            // throws InvalidCastException.
            return CanExecute((TParam)(parameter ?? default(TParam)));
        }

        void ICommand.Execute(object parameter)
        {
            ExecuteAsync((TParam)(parameter ?? default(TParam))).FireAndForgetSafeAsync(_errorHandler);
        }

        #endregion ICommand
    }
}
