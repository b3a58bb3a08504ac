using System;
using System.Threading.Tasks;

namespace Archivar.UIBase.Auxiliary
{
    /// <summary>
    /// Task notifying clients about the completion and allowing to image the progress.
    /// </summary>
    /// <typeparam name="TResult">Type of result the Task returns</typeparam>
    public sealed class NotifyTaskCompletion<TResult> : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="task">Task for which the completion need to be monitored</param>
        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
            // Watching starts at construction. A task that has already completed still completes
            // TaskCompletion.
            TaskCompletion = WatchTaskAsync(task);
        }
        /// <summary>
        /// Completes when the task ends in any state. The fault or cancellation is swallowed here
        /// but stays readable through IsFaulted, Exception and IsCanceled.
        /// </summary>
        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
            }
            // Handlers are read once, after completion; only those attached by then are notified,
            // and with none attached nothing is raised.
            var propertyChanged = PropertyChanged;
            if (propertyChanged == null)
                return;
            // These names are plain strings and must stay in step with the property names below.
            propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Status"));
            propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsCompleted"));
            propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsNotCompleted"));
            // Only the group of properties that matches the task's final state is raised.
            if (task.IsCanceled)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsCanceled"));
            }
            else if (task.IsFaulted)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsFaulted"));
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Exception"));
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("InnerException"));
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ErrorMessage"));
            }
            else
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsSuccessfullyCompleted"));
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Result"));
            }
        }
        /// <summary>
        /// Gets Task
        /// </summary>
        public Task<TResult> Task { get; private set; }
        /// <summary>
        /// Gets Task Result
        /// </summary>
        public Task TaskCompletion { get; private set; }
        /// <summary>
        /// Gets Result, if the Task completed successfully
        /// </summary>
        public TResult Result
        {
            get
            {
                // Returns the default instead of blocking or throwing while the task is running,
                // faulted or cancelled.
                return (Task.Status != TaskStatus.RanToCompletion) ? default(TResult) : Task.Result;
            }
        }
        /// <summary>
        /// Gets Status
        /// </summary>
        public TaskStatus Status { get { return Task.Status; } }
        /// <summary>
        /// Gets a value indicating whether Task Completed
        /// </summary>
        public bool IsCompleted { get { return Task.IsCompleted; } }
        /// <summary>
        /// Gets a value indicating whether Task Is Not Completed
        /// </summary>
        public bool IsNotCompleted { get { return !Task.IsCompleted; } }
        /// <summary>
        /// Gets a value indicating whether Task is Completed Successfully
        /// </summary>
        public bool IsSuccessfullyCompleted
        {
            get { return Task.Status == TaskStatus.RanToCompletion; }
        }
        /// <summary>
        /// Gets a value indicating whether Task is Cancelled
        /// </summary>
        public bool IsCanceled { get { return Task.IsCanceled; } }
        /// <summary>
        /// Gets a value indicating whether Task is Faulted
        /// </summary>
        public bool IsFaulted { get { return Task.IsFaulted; } }
        /// <summary>
        /// Gets Task Exception
        /// </summary>
        public AggregateException Exception { get { return Task.Exception; } }
        /// <summary>
        /// Gets Task Inner Exception
        /// </summary>
        public Exception InnerException
        {
            get
            {
                // The first inner exception, or null when the task has not faulted.
                return (Exception == null) ? null : Exception.InnerException;
            }
        }
        /// <summary>
        /// Gets Task Error Message
        /// </summary>
        public string ErrorMessage { get { return (InnerException == null) ? null : InnerException.Message; } }
        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
