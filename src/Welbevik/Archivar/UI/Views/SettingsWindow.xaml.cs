/*
 * Window for the accounting settings of one mandant, given by its path and password. It creates
 * its view model from the given services, makes it the DataContext and closes when the view model
 * asks it to. Loading of the data starts after the template has been applied.
 */
using System;
using MahApps.Metro.Controls;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.License;
using Welbevik.Archivar.UI.ViewModels;

namespace Welbevik.Archivar.UI.Views
{
    public partial class PelriroSettingsDialog : MetroWindow
    {

        public PelriroSettingsDialog(
            IExceptionUtility exceptionUtility,
            IAccounting accounting,
            IAccountingInterop accountingInterop,
            LicenseInfo licenseInfo,
            String mandantPath, 
            String mandantPassword
            )
        {
            InitializeComponent();

            this.ShowDialogsOverTitleBar = false;
            var model = new PelriroSettingsDialogViewModel(
                        exceptionUtility,
                        accounting,
                        accountingInterop,
                        licenseInfo,
                        this,
                        mandantPath,
                        mandantPassword);
            model.RequestCloseDialog += Model_RequestCloseDialog;

            DataContext = model;

        }


        /// <summary>
        /// executed when window load finished to load the data
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Invoke takes the async lambda as a plain Action, so it returns at the lambda's first
            // await. It neither waits for LoadData to finish nor passes any exception from
            // LoadData back to this method.
            if (DataContext is PelriroSettingsDialogViewModel vm)
                System.Windows.Application.Current.Dispatcher.Invoke(async () => { await vm.LoadData(); });
        }

        private void Model_RequestCloseDialog(Object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
