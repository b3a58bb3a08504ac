/*
 * Ties the main window to its view model and to a mediator that carries messages between parts of
 * the UI. The constructor subscribes three handlers: one for license validation, one for client
 * selection and one for preset selection. Loading the window starts a license check without
 * awaiting it. A valid result enables the preview pane and starts a background check for a newer
 * program version, which is announced through the mediator. An invalid result disables the pane
 * and may offer to open a license file. Dropped PDF files, whether plain file paths or virtual
 * files first written to a temp directory, are broadcast as an array of paths.
 */
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Presets;
using Welbevik.Archivar.UI.Auxiliary;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UI.ViewModels;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Welbevik.Archivar.UI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IFocusable
    {
        public MainWindow()
        {
            InitializeComponent();

            // Handlers are subscribed in the constructor, so they are in place before Loaded
            // starts the first validation whose result they receive.
            Register();
            ShowDialogsOverTitleBar = false;
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as MainWindowViewModel;
            // The task is started but not awaited, so Loaded returns at once and the validation
            // result arrives later as a mediator message.
            TaskUtilities.FireAndForgetSafeAsync(vm.ValidateAsync(true));


        }

        #region IFocusable

        void IFocusable.Focus()
        {
            // Implemented explicitly so that a call through IFocusable brings the whole window to
            // the foreground with Activate, apart from the Focus method the window inherits.
            this.Activate();
        }

        #endregion

        /// <summary>
        /// Declared async void because it is registered as a mediator Action&lt;object&gt;; the
        /// payload comes in as object and is ignored unless it is an OnLicenseValidatedArgs.
        /// </summary>
        private async void MainWindow_OnLicenseValidated(object args)
        {
            if (args is OnLicenseValidatedArgs arguments)
            {
                // The whole preview pane follows license validity, while the client and preset
                // handlers switch only the PDF editor inside it.
                previewPane.IsEnabled = arguments.IsValid;

                if (!arguments.IsValid && DataContext is MainWindowViewModel vm && vm?.DialogService != null)
                {
                    // When a license is already present, only the message is shown; without one,
                    // the user is asked whether to open a license file.
                    if (vm.License?.HasLicense ?? false)
                        await vm.DialogService.ShowMessage("Fehler", arguments.Message);
                    else
                    {
                        if (await vm.DialogService.ShowConfirmation("Fehler", arguments.Message + Environment.NewLine + "Möchten Sie jetzt eine Lizenz öffnen?"))
                        {
                            UIServices.LicenseSelector.Start(null, out var liceneFile);
                            // A null or empty path means no file was chosen and nothing changes;
                            // otherwise the license is stored first and then validated again.
                            if (!string.IsNullOrEmpty(liceneFile))
                            {
                                await vm.LicenseService.SetLicense(liceneFile);
                                await vm.ValidateAsync(false);
                            }
                        }
                    }
                }

                // The update check starts only on a valid result, after any dialog above has been
                // answered, and is not awaited.
                if (arguments.IsValid)
                    TaskUtilities.FireAndForgetSafeAsync(CheckHasArchivarUpdate());
            }
        }

        private void MainWindow_OnMandantSelectionChanged(object args)
        {
            if (args is MandantInfo mi)
            {
                // An archived client disables the PDF editor: IsArchived true gives IsEnabled
                // false.
                previewPane.pdfEditor.IsEnabled = !mi.IsArchived;
            }
        }

        private void MainWindow_OnPresetChanged(object args)
        {
            if (args is MandantPreset mp)
            {
                previewPane.pdfEditor.IsEnabled = !mp.IsArchived;
            }
        }

        private void root_DragEnter(object sender, DragEventArgs e)
        {
            // Only file-path drops get the copy effect; other data keeps the default effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        private void root_Drop(object sender, DragEventArgs e)
        {
            try
            {
                string[] paths = null;

                // Two sources are accepted: ordinary file paths, or virtual files whose names come
                // from FileGroupDescriptor and whose contents come from the matching FileContents
                // streams.
                if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                    paths = GetFormattedFiles((string[])e.Data.GetData(DataFormats.FileDrop));
                else if (e.Data.GetDataPresent("FileGroupDescriptor"))              // outlook
                {
                    OutlookDataObject dataObject = new OutlookDataObject(e.Data);

                    string[] filenames = (string[])dataObject.GetData("FileGroupDescriptor");

                    Stream[] filestreams = (Stream[])dataObject.GetData("FileContents");

                    List<string> maildaten = new List<string>();
                    // Names and streams are paired by index, so filestreams[i] must belong to
                    // filenames[i]; GetFileName strips any directory part, and empty, "." and ".."
                    // names are skipped before anything is written.
                    for (int i = 0; i < filenames.Length; i++)
                    {
                        var name = Path.GetFileName(filenames[i]);
                        if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                            continue;

                        // Two entries with the same name map to one temp path, which is listed
                        // only once; File.Create overwrites the file, so the later entry's content
                        // wins.
                        string fileName = Path.Combine(TempFileHelper.GetDirectory(), name);
                        if (!maildaten.Contains(fileName))
                            maildaten.Add(fileName);

                        // Each stream is cast to MemoryStream, and both streams are disposed once
                        // the content has been copied into the temp file.
                        using (MemoryStream ms = (MemoryStream)filestreams[i])
                        using (FileStream fstream = File.Create(fileName))
                        {                            
                            ms.WriteTo(fstream);
                        }
                    }

                    // Only PDF names pass GetFormattedFiles; for a.pdf and b.txt only the a.pdf
                    // path is kept, although b.txt has already been written to the temp directory.
                    if (maildaten.Count > 0)
                        paths = GetFormattedFiles(maildaten.ToArray());
                }
                

                // Nothing is broadcast when no PDF remains, because GetFormattedFiles then returns
                // null or an empty array.
                if (paths != null && paths.Length > 0)
                    Mediator.NotifyColleagues(MediatorToken.FilesDropped(), paths);
            }
            catch (Exception ex)
            {
                // Any exception during the drop is logged through the view model and does not
                // reach the drag-drop caller.
                LogException(ex, "MainWindow.Drop()");
            }
        }

        private async Task CheckHasArchivarUpdate()
        {
            try
            {
                // The new-version message is sent only when the helper reports true, and that true
                // value is its payload.
                var newVersion = await ArchivarVersionHelper.IsNewArchivarVersionAvailable();
                
                if (newVersion)
                    Mediator.NotifyColleagues(MediatorToken.NewArchivarVersionAvailable(), newVersion);
            }
            catch (Exception ex)
            {
                LogException(ex, "MainWindow.CheckHasArchivarUpdate()");
            }
        }

        private void LogException(Exception ex, string text)
        {
            // Logging needs a MainWindowViewModel that has an ExceptionUtility; without one, the
            // exception is dropped silently.
            if (DataContext != null && DataContext is MainWindowViewModel vm)
                vm.ExceptionUtility?.LogException(ex, text);
        }

        private string[] GetFormattedFiles(string[] files)
        {
            // Null or empty input gives null, while input with no PDF names gives an empty array,
            // so callers check for both.
            if (files == null || files.Length == 0)
                return null;

            List<string> paths = new List<string>();
            foreach (string file in files)
            {
                // The test ignores case through ToLower: "SCAN.PDF" passes and "scan.pdf.txt" does
                // not.
                if (!string.IsNullOrEmpty(file) && file.ToLower().EndsWith(".pdf"))
                    paths.Add(file);
            }

            return paths.ToArray();
        }

        private void Register()
        {
            // Each method is wrapped in an Action<object>, because the mediator hands over the
            // message payload as object.
            Mediator.Register(MediatorToken.LicenseValidated(), new Action<object>(MainWindow_OnLicenseValidated));
            Mediator.Register(MediatorToken.MandantSelectionChanged(), new Action<object>(MainWindow_OnMandantSelectionChanged));
            Mediator.Register(MediatorToken.PresetSelectionChanged(), new Action<object>(MainWindow_OnPresetChanged));
        }

        private void Unregister()
        {
            // New delegate instances are built for removal; they compare equal to the registered
            // ones under Delegate.Equals, since target and method are the same.
            Mediator.Unregister(MediatorToken.LicenseValidated(), new Action<object>(MainWindow_OnLicenseValidated));
            Mediator.Unregister(MediatorToken.MandantSelectionChanged(), new Action<object>(MainWindow_OnMandantSelectionChanged));
            Mediator.Unregister(MediatorToken.PresetSelectionChanged(), new Action<object>(MainWindow_OnPresetChanged));
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The main window never cancels its own closing.
            e.Cancel = false;
        }
    }
}
