/*
 * Backs the invoice approval and pre-approval window: it holds the responsible users and groups
 * passed in, filters users by search text and group, and records which action the user chose.
 * Window must be set, as the view does on a DataContext change, before any command that shows a
 * dialog, because the setter creates the dialog service. Close, DeletePreApproval and Process set
 * the StartProcess and StartDeletePreApproval flags and raise RequestCloseDialog; the caller then
 * reads GetSelectionResult. When no user is set to receive e-mail, Process first shows a name and
 * comment dialog and closes only once NameDescriptionDialogClosing sees it confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.UI.Auxiliary;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

#pragma warning disable CS1591

namespace Welbevik.Archivar.DataExtern.UI
{
    /// <summary>
    /// ViewModel for the vendor invoice prepare dialog window
    /// </summary>
    public class VendorInvoicePrepareDialogViewModel : ViewModelBase
    {
        private readonly List<ResponsibleUser> _responsibleUsers;
        private readonly List<ResponsibleUserDepartment> _groups;
        private MetroWindow _window;
        private IDialogService _dialogService;
        private IApprovalSetNameAndDescriptionViewModel _settings;
        private string _searchText;
        private bool _isPreApproval;
        private bool _canDeletePreApproval;
        private ResponsibleUserDepartment _selectedGroup;
        private IApprovalSetNameAndDescriptionViewModel _dialogResultModel;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="invoiceDocumentInformation"></param>
        /// <param name="responsibleUsers"></param>
        /// <param name="settings"></param>
        public VendorInvoicePrepareDialogViewModel(InvoiceDocumentInformation invoiceDocumentInformation, List<ResponsibleUser> responsibleUsers, IApprovalSetNameAndDescriptionViewModel settings, List<ResponsibleUserDepartment> groups, int preselectedGroupId, bool isPreApproval, bool canDeletePreApproval, string approvalComment)
        {
            _window = null;
            _dialogService = null;
            _responsibleUsers = responsibleUsers;
            _groups = groups;
            _settings = settings;
            _isPreApproval = isPreApproval;
            _canDeletePreApproval = canDeletePreApproval;
            Comment = approvalComment;

            // An id of 0 or less means no preselection; a positive id matching no group leaves
            // SelectedGroup null. A match goes through the setter and so starts a filter pass.
            if (preselectedGroupId > 0) SelectedGroup = _groups.FirstOrDefault(g => g.Id == preselectedGroupId);

            InvoiceDocumentInformation = invoiceDocumentInformation;

            ProcessCommand = new RelayCommand(_ => Process(), _ => CanProcess);
            CloseCommand = new RelayCommand(_ => Close());
            DeletePreApprovalCommand = new RelayCommand(_ => DeletePreApproval(), _ => CanDeletePreApproval);
        }

        public event EventHandler RequestCloseDialog;

        public bool IsPreApproval => _isPreApproval;

        public bool CanDeletePreApproval => _canDeletePreApproval;

        /// <summary>
        /// Write-only; each new window gets a new dialog service, and assigning the same window
        /// again changes nothing.
        /// </summary>
        public MetroWindow Window
        {
            set
            {
                if (_window == value) return;
                _window = value;
                _dialogService = new global::Archivar.UIBase.Services.DialogService(_window);
            }
        }

        public string PreApprovalSubject { get; set; }

        public string Comment { get; set; }

        public InvoiceDocumentInformation InvoiceDocumentInformation { get; }

        public string WindowTitle => $"Beleg {(_isPreApproval ? "Vorgenehmigung" : "Genehmigung")}";

        /// <summary>
        /// Builds a new list on every read; null when no users were passed.
        /// </summary>
        public List<ResponsibleUser> ResponsibleUsers => _responsibleUsers?.Where(ru => !ru.IsFilteredOut)
            .ToList();

        public string SearchGridFilter
        {
            set
            {
                if (value == _searchText) return;
                _searchText = value;
                // The filter runs on a thread-pool thread, so the immediate notification below may
                // still show the old state; FilterItems raises it again when it finishes.
                Task.Run(() => FilterItems());
                OnPropertyChanged("ResponsibleUsers");
            }
        }

        /// <summary>
        /// Stichwortsuche für Rezipienten-Liste. Passes run one at a time, so the last one reads
        /// the latest text and group.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void FilterItems()
        {
            //If _searchText is an empty string, show everything
            if (!string.IsNullOrWhiteSpace(_searchText) || _selectedGroup != null ||
                _responsibleUsers.Any(ru => ru.IsFilteredOut))
            {
                // Null text becomes empty, and an empty string is contained in every name and
                // e-mail, so with no text only the group check can hide users.
                string searchText = _searchText?.ToLower().Trim() ?? "";

                //Name, e-mail and group names are filtered
                foreach (ResponsibleUser user in _responsibleUsers)
                {
                    // A group whose Id is 0 or less does not filter. Example: selected group Id 3,
                    // user in departments 1 and 2, or with no departments, is hidden.
                    if (_selectedGroup != null && _selectedGroup.Id > 0 && (user.Departments == null || user.Departments.All(d => d.Id != _selectedGroup.Id)))
                    {
                        user.IsFilteredOut = true;
                        continue;
                    }

                    // Case-insensitive substring match on name, e-mail or any department name;
                    // e.g. text " BER " becomes "ber" and keeps a user named Robert.
                    if (!user.Name.ToLower().Contains(searchText) &&
                        !user.Email.ToLower().Contains(searchText) && (user.Departments == null || user.Departments.All(d => !d.Name.ToLower().Contains(searchText))))
                    {
                        
                        user.IsFilteredOut = true;
                        continue;
                    }

                    // Users passing both checks are shown again, undoing an earlier pass.
                    user.IsFilteredOut = false;
                }
                OnPropertyChanged("ResponsibleUsers");
            }
        }

        public ResponsibleUserDepartment SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                // Compared by reference, so an equal but distinct group object still triggers a
                // new filter pass.
                if (value == _selectedGroup) return;
                _selectedGroup = value;
                Task.Run(() => FilterItems());
                OnPropertyChanged("ResponsibleUsers");
                OnPropertyChanged("SelectedGroup");
            }
        }

        public IEnumerable<ResponsibleUserDepartment> ResponsibleUserDepartmentsWithEmpty
        {
            get
            {
                // Prepends a fresh ResponsibleUserDepartment as the no-group choice; returns null
                // rather than an empty sequence when there are no groups.
                if (_groups.Any())
                {
                    var def = new List<ResponsibleUserDepartment>()
                    {
                        new ResponsibleUserDepartment()
                    };
                    return def.Concat(_groups);
                }
                return null;
            }
        }

        public bool StartProcess { get; private set; }

        public bool StartDeletePreApproval { get; private set; }

        public bool DeletedPreApprovalMoveFile { get; private set; }

        /// <summary>
        /// Always true, so the process command is never disabled.
        /// </summary>
        public bool CanProcess => true;

        public ICommand ProcessCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public ICommand DeletePreApprovalCommand { get; private set; }

        private void Close()
        {
            // Both flags are cleared, so GetSelectionResult reports that nothing was chosen.
            StartProcess = false;
            StartDeletePreApproval = false;
            RequestCloseDialog?.Invoke(this, null);
        }

        private async void DeletePreApproval()
        {
            // Null means aborted and leaves the window open unchanged; true or false both request
            // deletion, with the answer stored in DeletedPreApprovalMoveFile.
            bool? result = await _dialogService.ShowConfirmationWithAbort("Vorgenehmigung löschen", "Möchten Sie den Vorgenehmigungsbeleg wiederherstellen und im Eingangspfad ablegen?", 380);
            if (!result.HasValue) return;
            StartProcess = false;
            StartDeletePreApproval = true;
            DeletedPreApprovalMoveFile = result.Value;
            RequestCloseDialog?.Invoke(this, null);
        }

        /// <summary>
        /// Start processing
        /// </summary>
        private async void Process()
        {
            try
            {
                // All is also true for an empty list, so with no users the name and comment dialog
                // is shown too; otherwise the window closes at once with StartProcess true.
                if (_responsibleUsers.All(r => !r.SendEmail))
                {
                    //keine E-Mails werden verschickt, Namen trotzdem erfragen
                    var customDialog = new ApprovalSetNameAndDescriptionDialog(_dialogService.DialogSettings);

                    // Replaces the settings given to the constructor. The close handler hides the
                    // custom dialog, then NameDescriptionDialogClosing reads the Cancel flag set
                    // by the OK or Cancel command.
                    _settings = new ApprovalSetNameAndDescriptionViewModel(async (instance) =>
                    {
                        await DialogManager.HideMetroDialogAsync(_window, customDialog);
                        NameDescriptionDialogClosing();
                    })
                    {
                        //settings customizations
                        Title = _isPreApproval ? "Beleg vorgenehmigen" : "Beleg genehmigen",
                        WarningMessage = _isPreApproval ? "Wenn Sie den Beleg direkt vorgenehmigen werden alle bestehenden Vorgenehmigungen dieses Belegs gelöscht!" : "Wenn Sie den Beleg direkt genehmigen werden alle bestehenden Genehmigungen dieses Belegs gelöscht!",
                        OkText = _isPreApproval ? "Vorgenehmigen" : "Genehmigen",
                        WindowsUsername = Environment.UserName,
                        AdditionalNameTitle = "Zusätzlicher Name:",
                        DescriptionTitle = "Kommentar:"
                    };

                    customDialog.DataContext = _settings;

                    //Dialog anzeigen
                    await _window?.ShowMetroDialogAsync(customDialog);
                    // Returns without closing: the window stays open until the inner dialog's
                    // close handler runs.
                    return;
                }

                StartProcess = true;
                RequestCloseDialog?.Invoke(this, null);
            }
            catch (Exception)
            {
                // The window is still asked to close before rethrowing; as Process is async void,
                // the rethrown exception goes to the synchronization context, not to the command's
                // caller.
                RequestCloseDialog?.Invoke(this, null);
                throw;
            }
        }

        public void NameDescriptionDialogClosing()
        {
            // On cancel nothing changes and the window stays open, so the user can choose again.
            if (_settings.Cancel) return;
            StartProcess = true;
            // Only a confirmed dialog's model reaches SetNameResult; otherwise it stays null.
            _dialogResultModel = _settings;
            RequestCloseDialog?.Invoke(this, null);
        }

        /// <summary>
        /// Meant to be read after the window has closed; PreApprovalSubject is passed only for
        /// pre-approvals and is null otherwise.
        /// </summary>
        public global::Archivar.DataExtern.Webservice.ApprovalSelectionResult GetSelectionResult() => new global::Archivar.DataExtern.Webservice.ApprovalSelectionResult()
        {
            StartProcess = StartProcess,
            StartDeletePreApproval = StartDeletePreApproval,
            DeletedPreApprovalMoveFile = DeletedPreApprovalMoveFile,
            Comment = Comment,
            PreApprovalSubject = IsPreApproval ? PreApprovalSubject : null,
            SetNameResult = _dialogResultModel
        };
    }
}
