/*
 * Window for the export. It sets its title from the kind of export, builds its view model from the
 * container's web service and dialog service, and lets the user pick the target file. The chosen
 * path goes into the view model, whose export command needs a path before it can run.
 */
using Archivar.Pelriro.Commands.UI.Auxiliary;
using Autofac;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.UIServices;
using System;
using System.Windows;

namespace Archivar.Pelriro.Commands.UI
{
    /// <summary>
    /// The export window of the postings without a filed PDF, or of a payment run; its title is what Handler looks for.
    /// </summary>
    public partial class ExportNotCompletedInvoicesView : MetroWindow, IArchivarPelriroWindowBase
    {
        private readonly string _mandantPath;
        private readonly string _pwd;
        private readonly bool _isPaymentRun;
        private readonly LogWriter _logWriter;

        public ExportNotCompletedInvoicesView(string mandantPath, string pwd, bool isPaymentRun, LogWriter logWriter)
        {
            InitializeComponent();

            _mandantPath = mandantPath;
            _pwd = pwd;
            _isPaymentRun = isPaymentRun;
            _logWriter = logWriter;
            // Set in the constructor, before any data context exists, so the title is in place
            // from the start.
            Title = isPaymentRun ? ExportNotCompletedInvoicesViewModel.TitlePaymentRun : ExportNotCompletedInvoicesViewModel.Title;
        }

        public void SetDataContext(IContainer container)
        {
            var vm = new ExportNotCompletedInvoicesViewModel(_mandantPath, _pwd, _isPaymentRun, _logWriter,
                container.Resolve<IExternWebservice>(), container.Resolve<IDialogService>());
            vm.RequestClose += (s, e) => Close();
            DataContext = vm;
        }

        private void SelectFile_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name is the window title; the extension the user ends up with
            // decides the format in the view model.
            var dialog = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx|PDF (*.pdf)|*.pdf", FileName = Title };
            // A cancelled dialog, or a data context of another type, leaves the path unchanged.
            if (dialog.ShowDialog(this) == true && DataContext is ExportNotCompletedInvoicesViewModel vm)
            {
                vm.ExportFilePath = dialog.FileName;
            }
        }
    }
}
