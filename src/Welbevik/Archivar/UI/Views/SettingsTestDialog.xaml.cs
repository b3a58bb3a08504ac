/*
 * Window that checks a mandant preset. It builds a test view model from the given services and the
 * preset, makes it the DataContext and closes itself when the view model raises
 * RequestCloseDialog. The test starts once the template has been applied, through the application
 * dispatcher.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Presets;
using Archivar.UIBase.Settings;

namespace Welbevik.Archivar.UI.Views
{
    public partial class SettingsTestDialog : MetroWindow
    {

        public SettingsTestDialog(
            IExceptionUtility exceptionUtility,
            IAccounting accounting,
            MandantPreset preset
            )
        {
            InitializeComponent();
            this.Title = "Mandant überprüfen - " + preset.Name;
            this.ShowDialogsOverTitleBar = false;
            var model = new SettingsTestDialogViewModel(
                        exceptionUtility,
                        accounting,
                        preset,
                        this);
            model.RequestCloseDialog += Model_RequestCloseDialog;

            DataContext = model;

        }

        /// <summary>
        /// executed when window load finished to start the test
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The pattern check skips the start if DataContext has been replaced by something
            // else, and Invoke runs StartTest synchronously on the dispatcher thread.
            if (DataContext is SettingsTestDialogViewModel vm)
                Application.Current.Dispatcher.Invoke(() => { vm.StartTest(); });
        }

        private void Model_RequestCloseDialog(Object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
