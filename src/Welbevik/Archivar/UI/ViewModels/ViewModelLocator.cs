/*
 * Exposes the application's view models as instance properties for XAML bindings, each read
 * resolving through the static Provider, so Provider must be assigned before any binding reads a
 * property. Whether a read returns a shared or a new instance is decided by the provider.
 */
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UI.ViewModels;

namespace Welbevik.Archivar.UI.ViewModels
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Static and settable, so every locator instance resolves through the same provider.
        /// </summary>
        public static IViewModelProvider Provider { get; set; }

        static ViewModelLocator()
        {
        }

        public MainWindowViewModel MainWindow => Provider.GenericViewModel<MainWindowViewModel>();

        public ToolBarViewModel ToolBar => Provider.GenericViewModel<ToolBarViewModel>();

        public SectionOpenViewModel SectionOpen => Provider.GenericViewModel<SectionOpenViewModel>();

        public SectionOCRViewModel SectionOCR => Provider.GenericViewModel<SectionOCRViewModel>();

        public SectionEditViewModel SectionEdit => Provider.GenericViewModel<SectionEditViewModel>();

        /// <summary>
        /// Property name SectionSage returns the Pelriro section view model; bindings use this name.
        /// </summary>
        public SectionPelriroViewModel SectionSage => Provider.GenericViewModel<SectionPelriroViewModel>();

        public SectionProcessingViewModel SectionProcessing => Provider.GenericViewModel<SectionProcessingViewModel>();

        /// <summary>
        /// Settings come through their own provider method and are typed by interface rather than
        /// resolved generically.
        /// </summary>
        public ISettingsViewModel Settings => Provider.GetSettings();
    }
}
