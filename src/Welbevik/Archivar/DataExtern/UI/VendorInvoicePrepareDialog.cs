/*
 * Hosts the invoice approval view model in a MetroWindow: when the DataContext becomes a
 * VendorInvoicePrepareDialogViewModel, the window gives itself to the view model for its dialogs
 * and closes whenever the view model raises RequestCloseDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Welbevik.Archivar.Settings;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.DataExtern.UI.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Framework.UI.Commands;

namespace Welbevik.Archivar.DataExtern.UI
{
    /// <summary>
    /// Interaction logic for VendorInvoicePrepareDialog
    /// </summary>
    public partial class VendorInvoicePrepareDialog : MetroWindow
    {
        public VendorInvoicePrepareDialog()
        {
            InitializeComponent();

            ShowDialogsOverTitleBar = false;

            DataContextChanged += DialogDataContextChanged;

            // Every selection in the responsible-user grid is undone at Render priority once the
            // change settles, so the grid never keeps a selected row.
            grdResponsibleUsers.SelectionChanged += (obj, e) => Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                new Action(() => grdResponsibleUsers.UnselectAll()));
        }

        private void DialogDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is VendorInvoicePrepareDialogViewModel vm)) return;

            vm.Window = this;

            vm.RequestCloseDialog += DialogResultEvent;
        }

        private void DialogResultEvent(object sender, EventArgs e)
        {
            Close();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The search box's clear-text part is made to ignore mouse hits; if the template has
            // no such part nothing changes.
            var clearTextButton = TreeHelper.FindChild<ContentControl>(txtSearch, "PART_ClearText");
            if (clearTextButton != null)
            {

                clearTextButton.IsHitTestVisible = false;
            }
        }
    }
}
