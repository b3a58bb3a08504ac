using Welbevik.Framework.UI.MVVM;

namespace Welbevik.Archivar.UI.ViewModels
{
    /// <summary>
    /// View model of the toolbar that hosts the sections; each section binds its own view model.
    /// </summary>
    public class ToolBarViewModel : ViewModelBase
    {
    }
}
