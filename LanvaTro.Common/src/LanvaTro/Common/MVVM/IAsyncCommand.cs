/*
 * Declares commands that add an awaitable execute to ICommand, with or without a typed parameter.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace LanvaTro.Common.MVVM
{
    public interface IAsyncCommand : ICommand
    {
        bool CanExecute();
        Task ExecuteAsync();
        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<TParam> : ICommand
    {
        bool CanExecute(TParam parameter);
        Task ExecuteAsync(TParam parameter);
        void RaiseCanExecuteChanged();
    }
}
