/*
 * Shows MahApps dialogs on one MetroWindow for the rest of the application: plain messages, yes/no
 * and yes/no/cancel questions, a restart-option choice and progress dialogs. Several public
 * methods pick between two paths. A positive maxWidth shows a FixedMessageDialog bound to a
 * FixedMessageDialogViewModel and waits until it unloads. Otherwise the built-in
 * DialogManager.ShowMessageAsync is used. Most calls are moved onto the WPF dispatcher thread
 * through the ExecuteSafe overloads before any dialog is touched. Every dialog gets its own fresh
 * MetroDialogSettings from GetBaseSettings, so button texts set for one dialog never carry over to
 * the next.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar;
using Welbevik.Archivar.Documents;
using Welbevik.Archivar.UI;
using Welbevik.Archivar.UIServices;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Archivar.UIBase.Services
{
    public class DialogService : IDialogService
    {
        #region Constructors

        /// <summary>
        /// Every dialog, hide call and current-dialog lookup in this class targets this window. It
        /// is set once in the constructor and never reassigned.
        /// </summary>
        private readonly MetroWindow _mainWindow;
        /// <summary>
        /// The window is chosen in this order: an explicitly passed window, then the application's
        /// main window if it is a MetroWindow, and otherwise construction fails with an exception.
        /// A main window that is a plain Window is therefore rejected.
        /// </summary>
        public DialogService(MetroWindow window = null)
        {
            if (window != null)
            {
                _mainWindow = window;
            }
            else if (Application.Current?.MainWindow != null && Application.Current.MainWindow is MetroWindow metroMainWindow)
            {
                _mainWindow = metroMainWindow;
            }
            else
            {
                throw new ArgumentNullException("Es wurde kein passendes Fenster für den DialogService gefunden");
            }
        }

        #endregion Constructors

        #region Props
        public MetroWindow MainWindow
        {
            get { return _mainWindow; }
        }

        /// <summary>
        /// Each read builds a new settings object. Changing the returned instance does not affect
        /// later dialogs.
        /// </summary>
        public MetroDialogSettings DialogSettings
        {
            get { return GetBaseSettings(); }
        }
        #endregion Props

        #region Methods

        /// <summary>
        /// Same as ShowMessage without a close callback, except that wait defaults to true, so the
        /// caller normally resumes only after the error is dismissed.
        /// </summary>
        public async Task ShowError(string title, string message, int maxWidth = 0, bool wait = true)
        {
            await ShowMessage(title, message, null, maxWidth, wait);
        }

        /// <summary>
        /// A positive maxWidth selects the custom-dialog overload because the int sits in third
        /// position. Zero or a negative value selects the Action/bool overload, since a bool cannot
        /// bind to the public method's int parameter.
        /// </summary>
        public async Task ShowMessage(string title, string message, Action additionalCloseAction = null, int maxWidth = 0, bool wait = false)
        {
            if (maxWidth > 0)
            {
                await ExecuteSafe(async () => { await ShowMessage(title, message, maxWidth, additionalCloseAction, wait); });
            }
            else
            {
                await ExecuteSafe(async () => { await ShowMessage(title, message, additionalCloseAction, wait); });
            }
        }

        /// <summary>
        /// The close callback runs inside the view model's close handler, after the dialog is
        /// hidden. With wait false, the caller continues as soon as the dialog is shown.
        /// </summary>
        private async Task ShowMessage(string title, string message, int maxWidth, Action additionalCloseAction = null, bool wait = false)
        {
            var customDialog = new FixedMessageDialog(GetBaseSettings());
            var settings = new FixedMessageDialogViewModel(async (instance) =>
            {
                // Hiding comes first so that the dialog has left the window before
                // additionalCloseAction runs, for example when that action opens another dialog.
                await DialogManager.HideMetroDialogAsync(_mainWindow, customDialog);

                additionalCloseAction?.Invoke();
            });

            settings.Title = title;
            settings.Message = message;
            settings.IsCancelVisible = false;
            settings.OKButtonText = "OK";
            settings.MaxWidth = maxWidth;

            customDialog.DataContext = settings;

            await DialogManager.ShowMetroDialogAsync(_mainWindow, customDialog);
            if (wait)
            {
                // Without this await the task completes when the dialog appears, not when it is
                // closed.
                await customDialog.WaitUntilUnloadedAsync();
            }
        }

        /// <summary>
        /// ShowMessageAsync completes only after the user presses OK, so the callback placed after
        /// it runs on close whether or not the caller waits.
        /// </summary>
        private async Task ShowMessage(string title, string message, Action additionalCloseAction, bool wait)
        {
            var settings = GetBaseSettings();
            settings.AffirmativeButtonText = "OK";

            // With wait false the returned task is already complete while the message is still
            // open.
            await HandleWaitOrNot(wait, async () =>
            {
                await DialogManager.ShowMessageAsync(_mainWindow, title, message, MessageDialogStyle.Affirmative, settings);

                additionalCloseAction?.Invoke();
            });
        }

        /// <summary>
        /// Always waits for the answer. Returns true only for the affirmative choice. The optional
        /// callback receives the inverse, so it gets true for "Nein" or any other non-affirmative
        /// close.
        /// </summary>
        public async Task<bool> ShowConfirmation(string title, string message, int maxWidth = 0, Action<bool> additionalCloseAction = null)
        {
            if (maxWidth > 0)
            {
                return await ExecuteSafe(() => ShowConfirmation(title, message, additionalCloseAction, maxWidth));
            }
            else
            {
                return await ExecuteSafe(() => ShowConfirmation(title, message, additionalCloseAction));
            }
        }

        /// <summary>
        /// The answer is read from the view model after the dialog unloads. Any result other than
        /// Canceled counts as yes.
        /// </summary>
        private async Task<bool> ShowConfirmation(string title, string message, Action<bool> additionalCloseAction, int maxWidth)
        {
            var customDialog = new FixedMessageDialog(GetBaseSettings());
            var settings = new FixedMessageDialogViewModel(async (instance) =>
            {
                await DialogManager.HideMetroDialogAsync(_mainWindow, customDialog);

                // The callback receives true when the user chose "Nein" (the cancel button, Canceled), which is the opposite sense
                // of the returned bool.
                additionalCloseAction?.Invoke(instance.Result == MessageDialogResult.Canceled);
            });

            settings.Title = title;
            settings.Message = message;
            if (maxWidth > 0) { settings.MaxWidth = maxWidth; }
            settings.IsCancelVisible = true;
            settings.CancelButtonText = "Nein";
            settings.OKButtonText = "Ja";

            customDialog.DataContext = settings;

            await DialogManager.ShowMetroDialogAsync(_mainWindow, customDialog);

            await customDialog.WaitUntilUnloadedAsync();

            // Example: the user presses "Ja", Result is not Canceled, and the method returns true,
            // while the callback above received false.
            return settings.Result != MessageDialogResult.Canceled;
        }

        /// <summary>
        /// With the built-in dialog, Escape also produces Negative because of DialogResultOnCancel
        /// in GetBaseSettings, so it is treated the same as "Nein".
        /// </summary>
        private async Task<bool> ShowConfirmation(string title, string message, Action<bool> additionalCloseAction = null)
        {
            var settings = GetBaseSettings();
            settings.AffirmativeButtonText = "Ja";
            settings.NegativeButtonText = "Nein";

            var result = await DialogManager.ShowMessageAsync(_mainWindow, title, message, MessageDialogStyle.AffirmativeAndNegative, settings);

            // Example: "Nein" gives Negative, so the callback gets true and the method returns
            // false.
            additionalCloseAction?.Invoke(result != MessageDialogResult.Affirmative);

            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// Always uses the custom dialog, even when maxWidth is zero. In that case MaxWidth is
        /// simply left unset. No close callback is offered.
        /// </summary>
        public async Task<bool> ShowConfirmationWithPreviousAbort(string title, string message, int maxWidth = 0)
        {
            return await ExecuteSafe(async () =>
            {
                var customDialog = new FixedMessageDialog(GetBaseSettings());
                var settings = new FixedMessageDialogViewModel(async (instance) =>
                {
                    await DialogManager.HideMetroDialogAsync(_mainWindow, customDialog);
                });

                settings.Title = title;
                settings.Message = message;
                if (maxWidth > 0) { settings.MaxWidth = maxWidth; }
                settings.IsCancelVisible = true;
                settings.CancelButtonText = "Abbrechen";
                settings.OKButtonText = "Weiter";

                customDialog.DataContext = settings;

                await DialogManager.ShowMetroDialogAsync(_mainWindow, customDialog);

                await customDialog.WaitUntilUnloadedAsync();

                // "Abbrechen" is the cancel button and yields Canceled, so it returns false. "Weiter"
                // returns true.
                return settings.Result != MessageDialogResult.Canceled;
            });
        }

        /// <summary>
        /// Tri-state answer: true for "Ja", null for "Abbrechen" and false for "Nein". The maxWidth
        /// switch works as in ShowConfirmation.
        /// </summary>
        public async Task<bool?> ShowConfirmationWithAbort(string title, string message, int maxWidth = 0, Action<bool> additionalCloseAction = null)
        {
            if (maxWidth > 0)
            {
                return await ExecuteSafe(() => ShowConfirmationWithAbort(title, message, additionalCloseAction, maxWidth));
            }
            else
            {
                return await ExecuteSafe(() => ShowConfirmationWithAbort(title, message, additionalCloseAction));
            }
        }

        /// <summary>
        /// The custom dialog shows three buttons by making both the cancel and the negative button
        /// visible.
        /// </summary>
        private async Task<bool?> ShowConfirmationWithAbort(string title, string message, Action<bool> additionalCloseAction, int maxWidth)
        {
            var customDialog = new FixedMessageDialog(GetBaseSettings());
            var settings = new FixedMessageDialogViewModel(async (instance) =>
            {
                await DialogManager.HideMetroDialogAsync(_mainWindow, customDialog);

                // In this path the callback receives true only for a Canceled result. The built-in
                // path below instead passes true for every non-affirmative result.
                additionalCloseAction?.Invoke(instance.Result == MessageDialogResult.Canceled);
            });

            settings.Title = title;
            settings.Message = message;
            if (maxWidth > 0) { settings.MaxWidth = maxWidth; }
            settings.IsCancelVisible = true;
            settings.IsNegativeVisible = true;
            settings.CancelButtonText = "Abbrechen";
            settings.NegativeButtonText = "Nein";
            settings.OKButtonText = "Ja";

            customDialog.DataContext = settings;

            await DialogManager.ShowMetroDialogAsync(_mainWindow, customDialog);

            await customDialog.WaitUntilUnloadedAsync();

            // "Ja" maps to true and "Abbrechen" (Canceled) maps to null. Every other result maps to false.
            switch (settings.Result)
            {
                case MessageDialogResult.Affirmative:
                    return true;

                case MessageDialogResult.Canceled:
                    return null;

                default:
                    return false;
            }
        }

        /// <summary>
        /// "Abbrechen" is the first auxiliary button here rather than a cancel button, so it is
        /// mapped to null through FirstAuxiliary.
        /// </summary>
        private async Task<bool?> ShowConfirmationWithAbort(string title, string message, Action<bool> additionalCloseAction)
        {
            var settings = GetBaseSettings();
            settings.AffirmativeButtonText = "Ja";
            settings.NegativeButtonText = "Nein";
            settings.FirstAuxiliaryButtonText = "Abbrechen";

            var result = await DialogManager.ShowMessageAsync(_mainWindow, title, message, MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);

            // Example: "Abbrechen" yields FirstAuxiliary, so the callback gets true and the method
            // returns null. "Nein" or Escape yields Negative, so the callback gets true and the
            // method returns false.
            additionalCloseAction?.Invoke(result != MessageDialogResult.Affirmative);

            switch (result)
            {
                case MessageDialogResult.Affirmative:
                    return true;
                case MessageDialogResult.FirstAuxiliary:
                    return null;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Not wrapped in ExecuteSafe, so the caller must already be on the dispatcher thread. The
        /// flag is handed to the view model and the choice is read back from its properties after
        /// the dialog unloads.
        /// </summary>
        public async Task<RestartApprovalDocumentOptions> GetRestartDocumentOption(bool isApprovalModuleActive)
        {
            var customDialog = new RestartApprovalDocumentOptionDialog(GetBaseSettings());
            var settings = new RestartApprovalDocumentOptionViewModel(isApprovalModuleActive, async (instance) =>
            {
                await DialogManager.HideMetroDialogAsync(_mainWindow, customDialog);
            });

            customDialog.DataContext = settings;

            await DialogManager.ShowMetroDialogAsync(_mainWindow, customDialog);
            await customDialog.WaitUntilUnloadedAsync();

            // The checks run in a fixed order. Cancel outranks append, and append outranks
            // replace. If both AppendToExistingFile and ReplaceExistingFile were set, the result
            // would be AppendToCurrentFile. If no flag is set, the result is
            // RestartWithCurrentFile.
            if (settings.Cancel)
            {
                return RestartApprovalDocumentOptions.Cancel;
            }

            if (settings.AppendToExistingFile)
            {
                return RestartApprovalDocumentOptions.AppendToCurrentFile;
            }

            if (settings.ReplaceExistingFile)
            {
                return RestartApprovalDocumentOptions.ReplaceCurrentFile;
            }

            return RestartApprovalDocumentOptions.RestartWithCurrentFile;
        }

        /// <summary>
        /// Returns the controller immediately, while the dialog is still open. The caller drives
        /// progress through it and closes it, for example via HideProgress.
        /// </summary>
        public async Task<ProgressDialogController> ShowProgressAsync(string title, string message, bool ownerCanCloseWithDialog = true, bool isIndeterminate = false)
        {
            return await ExecuteSafe(async () =>
            {
                var settings = GetBaseSettings();

                // The dialog is opened with isCancelable false, so this text only applies if the
                // caller later enables cancelling on the controller.
                settings.NegativeButtonText = "Abbrechen";
                settings.OwnerCanCloseWithDialog = ownerCanCloseWithDialog;
                var controller = await DialogManager.ShowProgressAsync(_mainWindow, title, message, false, settings);

                if (controller != null)
                {
                    // The fixed range of 0 to 100 lets callers pass percentages. For example,
                    // SetProgress(45) fills the bar to 45 percent.
                    controller.Minimum = 0;
                    controller.Maximum = 100;
                    if (isIndeterminate) { controller.SetIndeterminate(); }
                }

                return controller;
            });
        }

        /// <summary>
        /// Closes every stacked dialog on the main window, including custom ones and progress
        /// dialogs.
        /// </summary>
        public async Task HideAllVisibleDialogs()
        {
            await ExecuteSafe(() => HideAllVisibleDialogsFromWindow(_mainWindow));
        }

        private async Task HideAllVisibleDialogsFromWindow(MetroWindow window)
        {
            // Only the topmost current dialog is returned, so the dialogs are hidden one at a time
            // until none is left.
            var dialog = await DialogManager.GetCurrentDialogAsync<BaseMetroDialog>(window);

            while (dialog != null)
            {
                await DialogManager.HideMetroDialogAsync(window, dialog);
                dialog = await DialogManager.GetCurrentDialogAsync<BaseMetroDialog>(window);
            }
        }

        /// <summary>
        /// A null controller or one that is no longer open is skipped. Any exception thrown while
        /// closing is swallowed, so this call never fails because of the dialog's state.
        /// </summary>
        public async Task HideProgress(ProgressDialogController controller)
        {
            await ExecuteSafe(async () =>
            {
                try
                {
                    if (controller != null && controller.IsOpen)
                    {
                        await controller?.CloseAsync();
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Shared defaults for every dialog: accented colours, animated show and hide, and Negative
        /// as the result when a dialog is cancelled, for example with Escape. Callers only add
        /// button texts on top.
        /// </summary>
        private MetroDialogSettings GetBaseSettings()
        {
            return new MetroDialogSettings()
            {
                ColorScheme = MetroDialogColorScheme.Accented,
                AnimateShow = true,
                DialogResultOnCancel = MessageDialogResult.Negative,
                AnimateHide = true,
                OwnerCanCloseWithDialog = true
            };
        }

        /// <summary>
        /// With wait true the caller's task ends when func ends. With wait false, func starts
        /// running synchronously up to its first await and is then left to finish on its own.
        /// </summary>
        private async Task HandleWaitOrNot(bool wait, Func<Task> func)
        {
            if (wait)
            {
                await func();
            }
            else
            {
                func().FireAndForgetSafeAsync();
            }
        }

        #region SaveExecution

        /// <summary>
        /// Führt eine ausreichende Prüfung auf den Main-Thread aus um die mit dem Dispatcher verbundene Funktionalität zu verwenden
        /// </summary>
        private async Task ExecuteSafe(Func<Task> action)
        {
            // CheckAccess is true on the UI thread, where the action runs directly.
            // Application.Current must exist, otherwise this line throws.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                await action();
            }
            else
            {
                // Dispatcher.Invoke runs the async lambda on the UI thread only until its first
                // await and hands back its Task. The calling thread then awaits that Task.
                // Blocking stays short even for dialogs that stay open for a long time.
                await Application.Current.Dispatcher.Invoke(async () => { await action(); });
            }
        }

        /// <summary>
        /// Führt eine ausreichende Prüfung auf den Main-Thread aus um die mit dem Dispatcher verbundene Funktionalität zu verwenden
        /// </summary>
        private async Task<bool> ExecuteSafe(Func<Task<bool>> action)
        {
            // Same marshalling as the Task overload, but it passes the bool answer of a
            // confirmation back to the caller.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                return await action();
            }
            else
            {
                return await Application.Current.Dispatcher.Invoke(async () => { return await action(); });
            }
        }

        /// <summary>
        /// Führt eine ausreichende Prüfung auf den Main-Thread aus um die mit dem Dispatcher verbundene Funktionalität zu verwenden
        /// </summary>
        private async Task<bool?> ExecuteSafe(Func<Task<bool?>> action)
        {
            // Same marshalling, keeping the null that ShowConfirmationWithAbort returns for an
            // abort.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                return await action();
            }
            else
            {
                return await Application.Current.Dispatcher.Invoke(async () => { return await action(); });
            }
        }

        /// <summary>
        /// Führt eine ausreichende Prüfung auf den Main-Thread aus um die mit dem Dispatcher verbundene Funktionalität zu verwenden
        /// </summary>
        private async Task<ProgressDialogController> ExecuteSafe(Func<Task<ProgressDialogController>> action)
        {
            // Same marshalling for ShowProgressAsync. The controller is created on the UI thread,
            // but the caller may use it from the thread it awaited on.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                return await action();
            }
            else
            {
                return await Application.Current.Dispatcher.Invoke(async () => { return await action(); });
            }
        }

        #endregion SaveExecution

        #endregion Methods
    }
}
