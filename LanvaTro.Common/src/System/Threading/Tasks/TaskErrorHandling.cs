/*
 * Lets a task run without being awaited and routes any exception it throws to an optional handler.
 * TaskErrorHandler adapts an Action<Exception> to that handler interface.
 */
using System;
using System.Threading.Tasks;

namespace System.Threading.Tasks
{
    public static class TaskExtensions {
        public static async void FireAndForgetSafeAsync(this Task task, ITaskErrorHandler handler = null) {
            try
            {
                await task;
            }
            catch(Exception ex)
            {
                // With no handler, the exception is swallowed and never reaches the async void
                // method's context.
                handler?.HandleError(ex);
            }
        }
    }
    public class TaskErrorHandler : ITaskErrorHandler
    {
        private readonly Action<Exception> _errorAction;

        public TaskErrorHandler(Action<Exception> errorAction)
        {
            _errorAction = errorAction;
        }

        public void HandleError(Exception ex)
        {
            _errorAction?.Invoke(ex);
        }
    }
}
