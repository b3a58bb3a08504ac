/*
 * Lets the user pick one of several scanned QR code results. OK with a selected item, or a
 * double-click on an item, stores it in SelectedQrCode and closes with DialogResult true; abort
 * closes with false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using Welbevik.Archivar.Scan;

namespace Welbevik.Archivar.UI.Views
{
    public partial class QrCodeSelectionDialog : MetroWindow
    {
        public QrCodeSelectionDialog(List<QrCodeScanResult> result)
        {
            // Assigned before InitializeComponent, so QrCodes already holds the list when the XAML
            // is loaded.
            QrCodes = result;
            InitializeComponent();
            ShowDialogsOverTitleBar = false;
            // Metro dialogs shown over this window use the accent colours, and cancelling one
            // counts as a negative result.
            MetroDialogOptions = new MetroDialogSettings()
            {
                ColorScheme = MetroDialogColorScheme.Accented,
                AnimateShow = true,
                DialogResultOnCancel = MessageDialogResult.Negative,
                AnimateHide = false,
                OwnerCanCloseWithDialog = true
            };
        }

        public List<QrCodeScanResult> QrCodes { get; private set; }

        public QrCodeScanResult SelectedQrCode { get; set; }

        private void ButtonAbort_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {

            // With nothing selected, OK does nothing and the dialog stays open.
            if (lstCodes.SelectedItem is QrCodeScanResult scanResult)
            {
                SelectedQrCode = scanResult;
                DialogResult = true;
            }


        }

        
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem item && item.DataContext is QrCodeScanResult scanResult)
            {
                SelectedQrCode = scanResult;

                DialogResult = true;
            }
        }

    }
}
