/*
 * Hosts a tabbed OCR wizard with four steps: choose a mandant, select files, process them, then
 * review failed files. The constructor builds the view model and subscribes to its events. Each
 * event handler clears every tab's selection and selects the next step's tab through the
 * dispatcher, so it also works when the event is raised off the UI thread. TabItem_MouseDown
 * guards navigation by sending the user back to the first unmet step with a message, and the Back
 * and Next buttons reuse it through OpenNewTab. Closing while processing asks for confirmation
 * and, if the user agrees, starts an abort and shows a progress dialog.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MahApps.Metro.Controls;

using Welbevik.Archivar.Pdf;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.ViewModels;
using Welbevik.Archivar.UIServices;

namespace Welbevik.Archivar.UI.Views
{
    public partial class OcrProgressDialog : MetroWindow
    {
        public OcrProgressDialog(IDocumentsSelector documentsSelector, IOCRProcessing ocrProcessing, IMandantSelector mandantSelector, ISettings settings, string mandantPath)
        {

            InitializeComponent();
            ShowDialogsOverTitleBar = false;
            OcrProgressDialogViewModel viewModel = new OcrProgressDialogViewModel(documentsSelector, ocrProcessing, mandantSelector, settings, this, mandantPath);
            viewModel.RequestCloseDialog += DialogResultEvent;
            viewModel.FilesSelected += FilesSelected;
            viewModel.MandantSelected += MandantSelected;
            viewModel.ProcessFinished += ProcessFinished;
            // When a mandant path is passed in, the dialog opens on the file selection tab by
            // reusing the MandantSelected handler.
            if (!string.IsNullOrEmpty(mandantPath))
                MandantSelected(this, null);
            DataContext = viewModel;
        }

        private async void ProcessFinished(object sender, EventArgs e)
        {
            try
            {
                // DataContext is read on the dispatcher because this handler may run on whichever
                // thread raised ProcessFinished.
                OcrProgressDialogViewModel vm = Dispatcher.Invoke(() => DataContext as OcrProgressDialogViewModel);

                // Open metro dialogs are hidden before the wizard switches to the failed files
                // tab.
                if (vm?.DialogService != null)
                    await vm.DialogService.HideAllVisibleDialogs();

                // All four tabs are cleared first, so only the target tab ends up selected.
                Dispatcher.Invoke(ResetSelection);

                this.failedFiles.Dispatcher.Invoke(() => this.failedFiles.IsSelected = true);
            }
            catch (Exception)
            {
            }
        }

        private void MandantSelected(object sender, EventArgs e)
        {
            try
            {
                Dispatcher.Invoke(ResetSelection);

                this.selectFiles.Dispatcher.Invoke(() => this.selectFiles.IsSelected = true);
            }
            catch (Exception)
            {
            }
        }

        private void FilesSelected(object sender, EventArgs e)
        {
            try
            {
                Dispatcher.Invoke(ResetSelection);

                this.processFiles.Dispatcher.Invoke(() => this.processFiles.IsSelected = true);
            }
            catch (Exception)
            {
            }
        }

        private async void DialogResultEvent(object sender, EventArgs e)
        {
            OcrProgressDialogViewModel vm = Dispatcher.Invoke(() => DataContext as OcrProgressDialogViewModel);

            // Visible dialogs are hidden before the window closes.
            if (vm?.DialogService != null)
                await vm.DialogService?.HideAllVisibleDialogs();

            Dispatcher.Invoke(Close);
        }

        /// <summary>
        /// e.Cancel has to be set before the first await, because the async void handler returns to
        /// WPF at that await and WPF reads Cancel at that point. The confirmation and the abort
        /// then run while the window stays open.
        /// </summary>
        private async void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!(this.DataContext is OcrProgressDialogViewModel vm))
                return;


            if (vm.DialogService == null)
                return;

            // Only a process that is running and not already aborting blocks the close; while it
            // is aborting, the close goes ahead.
            if (vm.IsProcessing && !vm.IsAborting)
            {
                e.Cancel = true;
                this.MetroDialogOptions.AffirmativeButtonText = "Ja";
                this.MetroDialogOptions.NegativeButtonText = "Nein";

                bool result = await vm.DialogService.ShowConfirmation("Wirklich beenden?", "Die Texterkennung ist noch nicht fertig!" + Environment.NewLine + "Möchten Sie trotzdem schliessen?");

                // The close was already cancelled above, so on confirmation this handler starts
                // the abort and shows progress but does not close the window itself.
                if (result)
                {
                    //abort
                    vm.AbortCommand.Execute(true);

                    //metro dialog options
                    this.MetroDialogOptions.OwnerCanCloseWithDialog = false;

                    //show progress dialog
                    await vm.DialogService.ShowProgressAsync("Vorgang abbrechen", "Der Vorgang wird abgebrochen und danach wird das Fenster geschlossen! Bitte warten...", true, true);
                }
            }

            // Remaining dialogs are hidden only when the close actually goes ahead.
            if (!e.Cancel)
                await vm.DialogService.HideAllVisibleDialogs();
        }



        /// <summary>
        /// Runs on tab clicks, and also from OpenNewTab with e set to null. Each later tab requires
        /// the earlier steps. All three need a mandant that is neither empty nor the placeholder
        /// text. processFiles and failedFiles also need at least one file, and failedFiles needs a
        /// run that finished, with or without errors. If a step is missing, the click is marked
        /// handled, a message is shown and the user is moved to that step's tab.
        /// </summary>
        private async void TabItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TabItem tabItem && DataContext is OcrProgressDialogViewModel vm && vm.DialogService != null)
            {
                // Sets the dialog button text to OK, replacing the Ja/Nein text that the closing
                // prompt may have set.
                MetroDialogOptions.AffirmativeButtonText = "OK";


                switch (tabItem.Name)
                {
                    case "selectFiles":
                        if (string.IsNullOrEmpty(vm.MandantName) || vm.MandantName == OcrProgressDialogViewModel.MandantEmptyText)
                        {
                            // e is null when called from OpenNewTab, so there is no event to mark
                            // as handled.
                            if (e != null)
                                e.Handled = true;
                            await vm.DialogService.ShowMessage("Mandant wählen", "Bevor Sie weiterfahren können muss ein Mandant ausgewählt werden!");
                            ResetSelection();
                            selectMandant.IsSelected = true;
                            return;
                        }

                        break;

                    case "processFiles":
                        if (string.IsNullOrEmpty(vm.MandantName) || vm.MandantName == OcrProgressDialogViewModel.MandantEmptyText)
                        {
                            if (e != null)
                                e.Handled = true;
                            await vm.DialogService.ShowMessage("Mandant wählen", "Bevor Sie weiterfahren können muss ein Mandant ausgewählt werden!");
                            ResetSelection();
                            selectMandant.IsSelected = true;
                            return;
                        }

                        if (vm.FileCount == 0)
                        {
                            if (e != null)
                                e.Handled = true;
                            await vm.DialogService.ShowMessage("Dateien auswählen", "Bevor Sie weiterfahren können muss mindestens eine Datei ausgewählt werden!");
                            ResetSelection();
                            selectFiles.IsSelected = true;
                            return;
                        }

                        break;

                    case "failedFiles":
                        if (string.IsNullOrEmpty(vm.MandantName) || vm.MandantName == OcrProgressDialogViewModel.MandantEmptyText)
                        {
                            if (e != null)
                                e.Handled = true;
                            await vm.DialogService.ShowMessage("Mandant wählen", "Bevor Sie weiterfahren können muss ein Mandant ausgewählt werden!");
                            ResetSelection();
                            selectMandant.IsSelected = true;
                        }
                        else if (vm.FileCount == 0)
                        {
                            if (e != null)
                                e.Handled = true;
                            await vm.DialogService.ShowMessage("Dateien auswählen", "Bevor Sie weiterfahren können muss mindestens eine Datei ausgewählt werden!");
                            ResetSelection();
                            selectFiles.IsSelected = true;
                        }
                        else if (!vm.ProcessFinishedWithErrors && !vm.ProcessFinishedWithNoErrors)
                        {
                            if (e != null)
                                e.Handled = true;
                            await vm.DialogService.ShowMessage("Dateien verarbeiten", "Bevor Sie weiterfahren können müssen die Dateien verarbeiten werden!");
                            ResetSelection();
                            processFiles.IsSelected = true;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void CheckBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Collapsing a checkbox also unchecks it, so a hidden option never keeps a checked
            // value.
            if (sender is CheckBox cb && cb.Visibility == Visibility.Collapsed)
                cb.IsChecked = false;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at the first tab, so Back from index 0 stays at 0.
            var selectedTabIndex = (this.MainTabControl.SelectedIndex > 0) ? this.MainTabControl.SelectedIndex - 1 : 0;
            OpenNewTab(selectedTabIndex);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at the last tab; with 4 tabs, Next from index 3 stays at 3.
            var selectedTabIndex = (this.MainTabControl.SelectedIndex < this.MainTabControl.Items.Count - 1) ? this.MainTabControl.SelectedIndex + 1 : this.MainTabControl.Items.Count - 1;
            OpenNewTab(selectedTabIndex);
        }

        private void ResetSelection()
        {
            this.selectMandant.IsSelected = false;
            this.selectFiles.IsSelected = false;
            this.processFiles.IsSelected = false;
            this.failedFiles.IsSelected = false;
        }

        /// <summary>
        /// Selects the tab first and then runs the same step checks as a click, which can move the
        /// selection back to an earlier tab.
        /// </summary>
        private void OpenNewTab(int index)
        {
            if (this.MainTabControl.Items[index] is TabItem tabItem && tabItem != null)
            {
                ResetSelection();

                tabItem.IsSelected = true;
                this.TabItem_MouseDown(tabItem, null);
            }
        }
    }
}
