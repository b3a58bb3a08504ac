/*
 * Hosts ApprovalsOverviewViewModel. The constructor only stores the window's arguments,
 * SetDataContext builds the view model from the container's services, and loading starts once the
 * window has rendered. Button clicks pass the workflow id from the clicked element's Tag to the
 * view model. SetDataContext has to run before the window renders, because the handlers use the
 * view model it creates.
 */
using Archivar.Pelriro.Commands.UI.Auxiliary;
using Autofac;
using MahApps.Metro.Controls;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UIServices;
using System;
using System.Threading.Tasks;
using System.Windows;
using IContainer = Autofac.IContainer;

namespace Archivar.Pelriro.Commands.UI
{
    /// <summary>
    /// The classic approvals window: the approvals of the open accounting dialog, of the whole mandant or of a
    /// local approvals file, as one list (ApprovalsOverviewViewModel holds the logic).
    /// </summary>
    public partial class ApprovalsView : MetroWindow, IArchivarPelriroWindowBase
    {
        private readonly string _mandantPath;
        private readonly string _passwd;
        private readonly bool _fullOverview;
        private readonly LogWriter _logWriter;
        private readonly string _localFilePath;
        private ApprovalsOverviewViewModel vm;

        public ApprovalsView(string mandantPath, string passwd, bool fullOverview, LogWriter logWriter, string localFilePath = null)
        {
            InitializeComponent();

            _mandantPath = mandantPath;
            _passwd = passwd;
            _fullOverview = fullOverview;
            _logWriter = logWriter;
            _localFilePath = localFilePath;
        }

        public void SetDataContext(IContainer container)
        {
            vm = new ApprovalsOverviewViewModel(_mandantPath, _passwd, _fullOverview, _logWriter, container.Resolve<ISettings>(), container.Resolve<IDocumentService>(),
                container.Resolve<IDialogService>(), container.Resolve<IExternWebservice>(), container.Resolve<IJsonFileService>(), container.Resolve<ILicenseService>(), _localFilePath);
            // The close request may come from a background thread, so Close is handed to the
            // window's dispatcher.
            vm.RequestCloseDialog += (s, e) => Dispatcher.InvokeAsync(Close);
            DataContext = vm;
        }

        private void MetroWindow_ContentRendered(object sender, EventArgs e)
        {
            // Loading runs off the UI thread so the window stays responsive; the task isn't
            // awaited, and load errors are handled inside the view model.
            Task.Run(() => vm.InitalizeArchivarSettingsAndInfos());
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Tag has to hold the approval's workflow id as an int; any other value throws on the
            // cast.
            vm.OpenPreApprovalFileInArchivar((int)((FrameworkContentElement)sender).Tag);
        }

        private async void CompleteComment_Click(object sender, RoutedEventArgs e)
        {
            // The same Tag convention as for opening a file; the view model's call is awaited so
            // the rows refresh afterwards.
            await vm.CompleteComment((int)((FrameworkContentElement)sender).Tag);
        }

        private async void ResetComment_Click(object sender, RoutedEventArgs e)
        {
            await vm.ResetComment((int)((FrameworkContentElement)sender).Tag);
        }
    }
}
