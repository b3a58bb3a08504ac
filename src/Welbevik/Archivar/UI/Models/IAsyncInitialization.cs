using System.Threading.Tasks;

namespace Welbevik.Archivar.UI.Models
{
    /// <summary>
    /// Interface for the Initialization of a View Model asynchrony
    /// </summary>
    public interface IAsyncInitialization
    {
        /// <summary>
        /// Gets the task Initialization.
        /// </summary>
        /// <value>
        /// The initialization.
        /// </value>
        Task Initialization { get; }
    }
}
