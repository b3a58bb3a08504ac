using System.Threading.Tasks;
using System.Windows.Input;

namespace Archivar.UIBase.Auxiliary
{
    /// <summary>
    /// Interface for asyncron command implementation
    /// </summary>
    /// <remarks>
    /// https://code-maze.com/async-command-pattern-xaml/
    /// </remarks>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Executes the Command asynchronously
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        /// <returns>Task representing the async operation</returns>
        Task ExecuteAsync(object parameter);
    }
}
