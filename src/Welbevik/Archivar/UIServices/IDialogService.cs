using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.Documents;
using System;
using System.Threading.Tasks;

namespace Welbevik.Archivar.UIServices
{
    /// <summary>
    /// Messages, confirmations and progress dialogs shown inside the main window
    /// (implemented by Archivar.UIBase.Services.DialogService).
    /// </summary>
    public interface IDialogService
    {
        MetroWindow MainWindow { get; }

        MetroDialogSettings DialogSettings { get; }

        /// <summary>
        /// The defaults differ: wait is true for ShowError but false for ShowMessage.
        /// </summary>
        Task ShowError(string title, string message, int maxWidth = 0, bool wait = true);

        Task ShowMessage(string title, string message, Action additionalCloseAction = null, int maxWidth = 0, bool wait = false);

        Task<bool> ShowConfirmation(string title, string message, int maxWidth = 0, Action<bool> additionalCloseAction = null);

        Task<bool> ShowConfirmationWithPreviousAbort(string title, string message, int maxWidth = 0);

        /// <summary>
        /// The nullable result leaves room for a third answer besides yes and no.
        /// </summary>
        Task<bool?> ShowConfirmationWithAbort(string title, string message, int maxWidth = 0, Action<bool> additionalCloseAction = null);

        Task<RestartApprovalDocumentOptions> GetRestartDocumentOption(bool isApprovalModuleActive);

        /// <summary>
        /// The returned controller is handed back to HideProgress to close the dialog.
        /// </summary>
        Task<ProgressDialogController> ShowProgressAsync(string title, string message, bool ownerCanCloseWithDialog = true, bool isIndeterminate = false);

        Task HideAllVisibleDialogs();

        Task HideProgress(ProgressDialogController controller);
    }
}
