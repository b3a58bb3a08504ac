/*
 * Base for commands whose work returns a Task. Execute starts ExecuteAsync without awaiting its
 * result, so ICommand callers regain control at the first await. CanExecuteChanged is tied to
 * WPF's CommandManager, so RaiseCanExecuteChanged makes every command re-query its state, not just
 * this one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;


namespace Archivar.UIBase.Auxiliary
{
    /// <summary>
    /// Abstract class for async command
    /// </summary>
    /// <remarks>
    /// https://code-maze.com/async-command-pattern-xaml/
    /// </remarks>
    public abstract class AsyncCommandBase : IAsyncCommand
    {
        public abstract bool CanExecute(object parameter);
        public abstract Task ExecuteAsync(object parameter);

        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        protected void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
