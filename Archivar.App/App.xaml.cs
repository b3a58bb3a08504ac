using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Syncfusion.Licensing;
using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.Startup;
using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Archivar.UI.Views;

namespace Welbevik.Archivar.UI
{
    /// <summary>
    /// Starts the archiving window standalone. A PDF passed on the command line is opened once the
    /// window is loaded (DocumentPreparingService.GetStartDocument).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SyncfusionLicenseProvider.RegisterLicense(PdfSdkKeys.SFRegKey);

            // A null window selects standalone mode; the approval web service's address comes from
            // the setting ApprovalWebserviceAddress (empty: the web service's own).
            var container = new Bootstrapper(ConfigurationManager.AppSettings["ApprovalWebserviceAddress"] ?? "", null).Container;
            ViewModelLocator.Provider = new ViewModelProvider(container);

            // The dialog service needs the main window, so nothing is resolved before it exists;
            // its view models are resolved through the locator while it is built.
            var window = new MainWindow();
            Task.Run(() => container.Resolve<ISettings>().LoadAsync()).Wait();
            window.Show();
        }
    }
}
