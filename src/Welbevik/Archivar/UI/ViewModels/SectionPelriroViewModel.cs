using Welbevik.Framework.UI.MVVM;

namespace Welbevik.Archivar.UI.ViewModels
{
    /// <summary>
    /// View model of the accounting program's section; shared, so its state survives view switches.
    /// </summary>
    public class SectionPelriroViewModel : ViewModelBase
    {
    }
}
