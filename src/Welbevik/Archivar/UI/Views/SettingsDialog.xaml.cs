/*
 * Connects the settings window to its view model: the constructor passes the update flag, routes
 * the view model's close request to Close, places the window and starts Init without awaiting it.
 * A PasswordBox cannot bind its password, so handlers copy each change from a box into the view
 * model as plain text. They also copy the stored value back into the box when a list selection
 * changes or the box loads, writing only when the two differ. A context menu inserts placeholder
 * tokens into the approval email text, each token at most once. Closing with unsaved changes first
 * asks the user to save or discard them.
 */
using Archivar.UIBase.Services;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Settings.Extern;
using Welbevik.Archivar.UI.Auxiliary;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.UIServices;
using Welbevik.Archivar.UI.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace Welbevik.Archivar.UI.Views
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    ///
    public partial class SettingsDialog : MetroWindow
    {

        public SettingsDialog(bool isNewArchivarVersionAvailable)
        {
            InitializeComponent();

            // DataContext comes from the XAML, so it is read only after InitializeComponent has
            // run; the constructor expects an ISettingsViewModel here.
            var vm = DataContext as ISettingsViewModel;
            vm.IsArchivarUpdateAvailable = isNewArchivarVersionAvailable;
            vm.RequestCloseDialog += DialogResultEvent;
            ShowDialogsOverTitleBar = false;

            WindowStartupLocation = WindowStartupLocation.Manual;
            Top = 150;
            // Centers the window horizontally on the primary screen using the XAML Width; a screen
            // 1920 wide and a window 800 wide give Left = 560.
            Left = (SystemParameters.PrimaryScreenWidth / 2) - (Width / 2);
            TaskUtilities.FireAndForgetSafeAsync(Init());
        }

        /// <summary>
        /// The export password box is filled only after Initialize completes, because ExportData is
        /// not available before then. The placeholder menu is built first, before the constructor
        /// returns, so it is there while Initialize runs or after it fails, and even when there is
        /// no view model.
        /// </summary>
        private async Task Init() 
        {            
            InitContextMenuPlaceholders();
            if (this.DataContext is ISettingsViewModel vm)
            {
                // The dialog service is set before Initialize runs, so Initialize and later
                // handlers such as view_Closing can show dialogs through it.
                vm.DialogService = new DialogService(this);
                await vm.Initialize();
                passwordBox2.Password = vm.ExportData?.OptionalPassword;
            }
        }

        private void InitContextMenuPlaceholders()
        {
            // The menu is filled only when the XAML provides ctxPlaceholders. The order of these
            // Add calls fixes indices 0 to 7, which txtApprovalEmailValues_ContextMenuOpening
            // relies on, so a new token must be appended at the end and added there as well.
            if (ctxPlaceholders != null)
            {
                // BelegNr
                var itemBelegNr = GetPlaceholderMenuItem("{BelegNr}");
                ctxPlaceholders.Items.Add(itemBelegNr);

                // RgDatum
                var itemRgDatum = GetPlaceholderMenuItem("{RgDatum}");
                ctxPlaceholders.Items.Add(itemRgDatum);

                // RgSteller
                var itemRgSteller = GetPlaceholderMenuItem("{RgSteller}");
                ctxPlaceholders.Items.Add(itemRgSteller);

                // RgNr
                var itemRgNr = GetPlaceholderMenuItem("{RgNr}");
                ctxPlaceholders.Items.Add(itemRgNr);

                // Mandant
                var itemClient = GetPlaceholderMenuItem("{Mandant}");
                ctxPlaceholders.Items.Add(itemClient);

                // Anzeigename
                var itemAnzeigename = GetPlaceholderMenuItem("{Anzeigename}");
                ctxPlaceholders.Items.Add(itemAnzeigename);

                // Betrag
                var itemBetrag = GetPlaceholderMenuItem("{Betrag}");
                ctxPlaceholders.Items.Add(itemBetrag);

                // Währing
                var itemWaehrung = GetPlaceholderMenuItem("{Waehrung}");
                ctxPlaceholders.Items.Add(itemWaehrung);
            }
        }

        /// <summary>
        /// The header text is the exact token that Placeholder_Click inserts into the approval
        /// email text.
        /// </summary>
        private MenuItem GetPlaceholderMenuItem(string name)
        {
            var menuItem = new MenuItem
            {
                Header = name
            };

            menuItem.Click += Placeholder_Click;

            return menuItem;
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged BSTR and reads that into a managed string; the
        /// finally block frees the BSTR even if the read throws. The handlers store the resulting
        /// plain string on view-model properties.
        /// </summary>
        private static string SecureStringToString(SecureString value)
        {
            IntPtr valuePtr = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                Marshal.FreeBSTR(valuePtr);
            }
        }

        private async void OpenLicense_Click(object sender, RoutedEventArgs e)
        {            
            // A null or empty path means no file was chosen; otherwise the license is set first
            // and then validated, in that order.
            LicenseSelector.Start(null, out var liceneFile);
            if (!string.IsNullOrEmpty(liceneFile))
            {
                var vm = DataContext as ISettingsViewModel;

                await vm.SetLicense(liceneFile);
                await vm.ValidateLicense();                
            }
        }

        /// <summary>
        /// Raised by the view model's RequestCloseDialog; the Close call then passes through
        /// view_Closing.
        /// </summary>
        private void DialogResultEvent(object sender, EventArgs e)
        {
            Close();
        }

        private void InternetAddress_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the URI with its registered handler rather than
            // start it as a program.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }

        private void EmailAddress_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;

            // Supportmail https://stackoverflow.com/questions/496741/create-a-mailto-link-that-contains-a-body-with-line-breaks
            string emailsubject = vm.BuildSupportText().Replace(" ", "%20");
            string email = $"mailto:support@archive-help.example?subject=" + emailsubject;

            Process.Start(new ProcessStartInfo(email) { UseShellExecute = true });
        }

        private async void UpdateLicense_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;

            // Does nothing when DataContext is not an ISettingsViewModel.
            if (vm != null)
                await vm.GetNewLicense();
        }

        private void PasswordBox2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;

            // Each change is copied to ExportData as a plain string; if there is no ExportData,
            // the typed value is not stored.
            if (vm?.ExportData != null)
                vm.ExportData.OptionalPassword = SecureStringToString((sender as PasswordBox).SecurePassword);
        }

        private void passwordBox3_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;

            // Stores the client password on the selected preset in the same way; setting the box
            // from code in UpdatePasswort also raises this event, which writes the same value
            // back.
            if (vm?.SelectedPreset != null)
                vm.SelectedPreset.MandantPassword = SecureStringToString((sender as PasswordBox).SecurePassword);
        }

        private void ListPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;
            // The update is queued on the dispatcher and runs after this handler returns; nothing
            // is queued when no preset is selected.
            if (vm?.SelectedPreset != null)
                Dispatcher.BeginInvoke(new Action(() => UpdatePasswort(vm.SelectedPreset)));
        }

        private void UpdatePasswort(PresetViewModel selectedPreset)
        {
            if (mandantPassword != null && selectedPreset != null)
            {
                // The box is written only when its content differs from the preset's password,
                // which avoids raising another PasswordChanged for an equal value.
                if (SecureStringToString(mandantPassword.SecurePassword) != selectedPreset.MandantPassword)
                    mandantPassword.Password = selectedPreset.MandantPassword;
            }
            else
                mandantPassword.Password = "";
        }

        private void mandantPassword_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;
            var pwbox = sender as PasswordBox;
            // When the box loads, it takes the selected preset's password, again only when the two
            // differ.
            if (vm?.SelectedPreset != null && pwbox != null 
                && SecureStringToString(pwbox.SecurePassword) != vm.SelectedPreset.MandantPassword)
                    pwbox.Password = vm.SelectedPreset.MandantPassword;
        }

        private void Placeholder_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null && txtApprovalEmailValues != null)
            {
                // The header is the token, such as "{RgNr}"; a token that already appears in the
                // text is not inserted again.
                string value = item.Header.ToString().Trim();
                if (!string.IsNullOrEmpty(value) && !txtApprovalEmailValues.Text.Contains(value))
                {
                    // The token is inserted at the caret, and the caret then moves behind it: "Nr:
                    // " with caret 4 and "{RgNr}" gives "Nr: {RgNr}" with caret 4 + 6 = 10.
                    // IndexOf finds the inserted token because it was not in the text before.
                    txtApprovalEmailValues.Text = txtApprovalEmailValues.Text.Insert(txtApprovalEmailValues.CaretIndex, value);
                    txtApprovalEmailValues.CaretIndex = txtApprovalEmailValues.Text.IndexOf(value) + value.Length;
                }
            }
        }

        /// <summary>
        /// Each item is disabled when its token is already in the text, matching the duplicate
        /// check in Placeholder_Click; indices 0 to 7 follow the order used in
        /// InitContextMenuPlaceholders.
        /// </summary>
        private void txtApprovalEmailValues_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // BelegNr
            if (txtApprovalEmailValues.Text.Contains("{BelegNr}"))
                ((ctxPlaceholders.Items[0] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[0] as MenuItem)).IsEnabled = true;
            // RgDatum
            if (txtApprovalEmailValues.Text.Contains("{RgDatum}"))
                ((ctxPlaceholders.Items[1] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[1] as MenuItem)).IsEnabled = true;
            // RgSteller
            if (txtApprovalEmailValues.Text.Contains("{RgSteller}"))
                ((ctxPlaceholders.Items[2] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[2] as MenuItem)).IsEnabled = true;
            // RgNr
            if (txtApprovalEmailValues.Text.Contains("{RgNr}"))
                ((ctxPlaceholders.Items[3] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[3] as MenuItem)).IsEnabled = true;
            // Mandant
            if (txtApprovalEmailValues.Text.Contains("{Mandant}"))
                ((ctxPlaceholders.Items[4] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[4] as MenuItem)).IsEnabled = true;
            // Anzeigename
            if (txtApprovalEmailValues.Text.Contains("{Anzeigename}"))
                ((ctxPlaceholders.Items[5] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[5] as MenuItem)).IsEnabled = true;
            // Betrag
            if (txtApprovalEmailValues.Text.Contains("{Betrag}"))
                ((ctxPlaceholders.Items[6] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[6] as MenuItem)).IsEnabled = true;
            // Waehrung
            if (txtApprovalEmailValues.Text.Contains("{Waehrung}"))
                ((ctxPlaceholders.Items[7] as MenuItem)).IsEnabled = false;
            else
                ((ctxPlaceholders.Items[7] as MenuItem)).IsEnabled = true;
        }

        /// <summary>
        /// Stays true while a save-or-discard confirmation is open, so further close attempts
        /// during that dialog are cancelled instead of opening a second one.
        /// </summary>
        bool isWaitingForResponse = false;
        private async void view_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // schon offene dialog -> chancel this task
                if (isWaitingForResponse)
                {
                    e.Cancel = true;
                    return;
                }

                var vm = DataContext as ISettingsViewModel;

                // With no changes or no view model, e.Cancel is left as it is and the window
                // closes normally.
                if (vm?.IsChanged ?? false)
                {
                    isWaitingForResponse = true;
                    // The close is cancelled before the first await, because the event is finished
                    // once the handler yields; after the user answers, the flag is cleared and
                    // Close runs this handler again.
                    e.Cancel = true;

                    if (vm.HasErrors)
                    {
                        // With validation errors the changes cannot be saved: agreeing discards
                        // them and restores the theme before closing, while declining keeps the
                        // window open.
                        if (await vm.DialogService.ShowConfirmation("Änderungen Speichern", $"Die Änderungen können nicht gespeichert werden. Es wurden noch nicht alle notwenigen Felder ausgefüllt.{Environment.NewLine}Möchten Sie die Änderungen verwerfen?", 590))
                        {
                            vm.AcceptChanges();
                            vm.ResetAppTheme();

                            isWaitingForResponse = false;
                            Close();
                            return;
                        }
                        isWaitingForResponse = false;

                        return;
                    }

                    // Yes saves the changes; no discards them and restores the theme. In both
                    // cases the window then closes.
                    if (await vm.DialogService.ShowConfirmation("Änderungen Speichern", "Es sind noch offene Änderungen vorhanden. Möchten Sie die Einstellungen jetzt speichern?", 590))
                        await vm.Save();
                    else
                    {
                        vm.AcceptChanges();
                        vm.ResetAppTheme();
                    }

                    isWaitingForResponse = false;
                    Close();
                    return;
                }
            }
            catch (Exception)
            {
                // The flag is cleared before rethrowing, so a later close attempt is not blocked.
                isWaitingForResponse = false;
                throw;
            }
        }

        private void AddDepartment_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            // The menu item's DataContext is the department it stands for, and it is added to the
            // selected responsible user; nothing happens when no user is selected.
            var department = (item as FrameworkElement)?.DataContext as IDepartmentViewModel;
            var vm = DataContext as ISettingsViewModel;

            if (item != null && department != null && vm?.SelectedResponsibleUser != null)
                vm.SelectedResponsibleUser.AddDepartment(department);
        }

        private void Chip_DeleteClick(object sender, RoutedEventArgs e)
        {
            var chip = (Welbevik.Framework.UI.Controls.Chip)sender;
            // The chip's DataContext is the department to remove from the selected responsible
            // user.
            var department = (chip as FrameworkElement)?.DataContext as IDepartmentViewModel;
            var vm = DataContext as ISettingsViewModel;

            if (chip != null && department != null && vm?.SelectedResponsibleUser != null)
                vm.SelectedResponsibleUser.RemoveDepartment(department);
        }

        private void smtpPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;

            // The SMTP password is copied the same way as the preset password and stored on the
            // selected SMTP setting.
            if (vm?.SelectedSMTPSetting != null)
                vm.SelectedSMTPSetting.Password = SecureStringToString((sender as PasswordBox).SecurePassword);
        }

        private void smtpPassword_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;
            var pwbox = sender as PasswordBox;
            // When the box loads, it takes the selected setting's password only when the two
            // differ.
            if (vm?.SelectedSMTPSetting != null && pwbox != null 
                && SecureStringToString(pwbox.SecurePassword) != vm.SelectedSMTPSetting.Password)
                pwbox.Password = vm.SelectedSMTPSetting.Password;
        }


        private void ListSmtps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as ISettingsViewModel;
            // Unlike the preset list, clearing the SMTP selection also empties the box, through a
            // queued call just like the update.
            if (vm?.SelectedSMTPSetting != null)
                Dispatcher.BeginInvoke(new Action(() => UpdateSmtpPasswort(vm.SelectedSMTPSetting)));
            else
                Dispatcher.BeginInvoke(new Action(() => smtpPassword.Password = ""));
        }

        private void UpdateSmtpPasswort(global::Archivar.UIBase.Settings.Extern.ISMTPSettingViewModel selectedSmtpSetting)
        {
            if (smtpPassword != null && selectedSmtpSetting != null)
            {
                // The box is written only when it differs from the setting, as in UpdatePasswort.
                if (SecureStringToString(smtpPassword.SecurePassword) != selectedSmtpSetting.Password)
                    smtpPassword.Password = selectedSmtpSetting.Password;
            }
            else
                smtpPassword.Password = "";
        }
    }
}
