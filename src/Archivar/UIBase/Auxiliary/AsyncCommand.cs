using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;


namespace Archivar.UIBase.Auxiliary
{
    /// <summary>
    /// Command implemented from <see cref="IAsyncCommand"/> using asynchronous operations
    /// </summary>
    /// <typeparam name="TResult">Type of result the command returns when executed</typeparam>
    /// <remarks>
    /// https://code-maze.com/async-command-pattern-xaml/
    /// </remarks>
    public class AsyncCommand<TResult> : AsyncCommandBase,
        System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The command receives the cancel command's token; whether it stops early depends on the
        /// delegate.
        /// </summary>
        private readonly Func<CancellationToken, Task<TResult>> _command;
        private readonly CancelAsyncCommand _cancelCommand;
        /// <summary>
        /// When null, only the running state limits execution.
        /// </summary>
        private readonly Predicate<object> _canExecute = null;
        private NotifyTaskCompletion<TResult> _execution;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="command">Command to execute</param>
        public AsyncCommand(Func<CancellationToken, Task<TResult>> command)
        {
            _command = command;
            _cancelCommand = new CancelAsyncCommand();
        }

        /// <summary>
        /// Extended constructor enabling a predicate that validates if this command
        /// can be executed
        /// </summary>
        /// <param name="command">Command to execute</param>
        /// <param name="canExecute">Predicate to evaluate if the command can be executed</param>
        public AsyncCommand(Func<CancellationToken, Task<TResult>> command, Predicate<object> canExecute)
            : this(command)
        {
            _canExecute = canExecute;
        }

        /// <summary>
        /// Determines whether this instance can execute the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public override bool CanExecute(object parameter)
        {
            // Prevents re-entry: the command stays disabled until the previous execution
            // completes, whether it succeeded, faulted or was cancelled.
            return (Execution == null || Execution.IsCompleted) && (_canExecute == null || _canExecute(parameter));
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public override async Task ExecuteAsync(object parameter)
        {
            // Must come before the delegate is invoked, so a run that follows a cancelled one gets
            // a fresh token.
            _cancelCommand.NotifyCommandStarting();
            // The delegate runs synchronously up to its first await. A delegate that throws before
            // returning a task escapes ExecuteAsync instead of being captured.
            Execution = new NotifyTaskCompletion<TResult>(_command(_cancelCommand.Token));
            RaiseCanExecuteChanged();
            // The watcher swallows faults and cancellation, so the lines below run however the
            // command ends.
            await Execution.TaskCompletion;
            _cancelCommand.NotifyCommandFinished();
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Gets Cancel Command
        /// </summary>
        public ICommand CancelCommand
        {
            // A cancel button bound to this is enabled only while an execution is running and has
            // not yet been cancelled.
            get { return _cancelCommand; }
        }

        /// <summary>
        /// Gets Execution
        /// </summary>
        public NotifyTaskCompletion<TResult> Execution
        {
            get { return _execution; }
            private set
            {
                _execution = value;
                OnPropertyChanged();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(
        [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The same cancellation source is shared across runs. It is replaced only after it has
        /// been cancelled, so runs that are never cancelled reuse one token.
        /// </summary>
        private sealed class CancelAsyncCommand : ICommand
        {
            private CancellationTokenSource _cts = new CancellationTokenSource();
            private bool _commandExecuting;

            public CancellationToken Token { get { return _cts.Token; } }

            public void NotifyCommandStarting()
            {
                _commandExecuting = true;
                // A cancelled source cannot be reset, so only then is a new one created.
                if (!_cts.IsCancellationRequested)
                    return;
                _cts = new CancellationTokenSource();
                RaiseCanExecuteChanged();
            }

            public void NotifyCommandFinished()
            {
                _commandExecuting = false;
                RaiseCanExecuteChanged();
            }

            bool ICommand.CanExecute(object parameter)
            {
                return _commandExecuting && !_cts.IsCancellationRequested;
            }

            void ICommand.Execute(object parameter)
            {
                // This only signals the token. The run ends when the command observes it or
                // finishes on its own.
                _cts.Cancel();
                RaiseCanExecuteChanged();
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            private void RaiseCanExecuteChanged()
            {
                // InvalidateRequerySuggested makes WPF re-query every command hooked to
                // RequerySuggested, not just this one.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    // Helper class allowing async command XAML definition
    // not possible with the generic type
    public static class AsyncCommand
    {
        /// <summary>
        /// Factory method creating Async Command returning object
        /// </summary>
        /// <param name="command">Command to execute</param>
        /// <returns></returns>
        public static AsyncCommand<object> Create(Func<Task> command)
        {
            // The result is always null, and the token is discarded, so CancelCommand has no
            // effect on this command.
            return new AsyncCommand<object>(async _ =>
            {
                await command();
                return null;
            });
        }

        /// <summary>
        /// Factory method creating Async Command returning result object
        /// </summary>
        /// <param name="command">Command to execute</param>
        /// <returns></returns>
        public static AsyncCommand<TResult> Create<TResult>(Func<Task<TResult>> command)
        {
            // The token is discarded here as well.
            return new AsyncCommand<TResult>(_ => command());
        }

        /// <summary>
        /// Factory method creating Async Command returning object
        /// </summary>
        /// <param name="command">Command to execute</param>
        /// <param name="canExecute">Predicate to validate if the command can be executed</param>
        /// <returns></returns>
        public static AsyncCommand<object> Create(Func<Task> command, Predicate<object> canExecute)
        {
            return new AsyncCommand<object>(async _ =>
            {
                await command();
                return null;
            }, canExecute);
        }

        /// <summary>
        /// Factory method creating Async Command returning result object
        /// </summary>
        /// <param name="command">Command to execute</param>
        /// <param name="canExecute">Predicate to validate if the command can be executed</param>
        /// <returns></returns>
        public static AsyncCommand<TResult> Create<TResult>(Func<Task<TResult>> command,
            Predicate<object> canExecute)
        {
            return new AsyncCommand<TResult>(_ => command(), canExecute);
        }

        /// <summary>
        /// Factory method creating Async Command returning object
        /// </summary>
        /// <param name="command">Command to execute</param>
        /// <returns></returns>
        public static AsyncCommand<object> Create(Func<CancellationToken, Task> command)
        {
            // Only the overloads whose delegate takes a CancellationToken pass the token through.
            return new AsyncCommand<object>(async token =>
            {
                await command(token);
                return null;
            });
        }

        /// <summary>
        /// Factory method creating Async Command returning result object
        /// </summary>
        /// <param name="command">Command to execute</param>
        /// <returns></returns>
        public static AsyncCommand<TResult> Create<TResult>(Func<CancellationToken, Task<TResult>> command)
        {
            return new AsyncCommand<TResult>(command);
        }
    }
}
