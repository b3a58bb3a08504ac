using Welbevik.Archivar.UI.ViewModels;
using System;

namespace Welbevik.Archivar.UI
{
    /// <summary>
    /// Interface for the General View model provider.
    /// </summary>
    public interface IViewModelProvider
    {
        /// <summary>
        /// Gets a view model based on the generic (<see cref="T" /> )
        /// </summary>
        /// <typeparam name="T">Type of view model</typeparam>
        /// <returns></returns>
        T GenericViewModel<T>();
        /// <summary>
        /// Gets the setting view model.
        /// </summary>
        /// <returns></returns>
        ISettingsViewModel GetSettings();
    }
}
