/*
 * Loads approvals from one of three sources and turns them into filtered, sorted overview rows: a
 * local approvals file, the web service's full list for the mandant, or the approvals behind the
 * accounting dialog that is open. LoadApprovalDataAsync is the one loading path. It reads the page
 * size, shows a progress dialog, validates the licence and the approval module, reads the
 * mandant's current and previous-year settings, fetches the approvals, resolves each one's file
 * path and then builds the rows. The raw list _approvals is the shared state: search text, column
 * sorting and comment-state changes all rebuild ApprovalData from it through RefreshApprovalData.
 * PelriroCompleted tells the window that loading succeeded, and RequestCloseDialog tells it to
 * close after an error.
 */
using Archivar.Pelriro.Commands.UI.Auxiliary;
using Archivar.Sage50.Commands.Data;
using Archivar.Sage50.Commands.UI.Services;
using MahApps.Metro.Controls.Dialogs;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.DataExtern;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.License;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.Shared;
using Welbevik.Archivar.Sage50.UI;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.Settings;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.MVVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Archivar.Pelriro.Commands.UI
{
    /// <summary>
    /// The approvals of the accounting dialog that is open (payment run, voucher or open item), of the whole mandant
    /// (full overview) or of a local approvals file, with their states from the web service.
    /// </summary>
    public class ApprovalsOverviewViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Used as the title of the progress and error dialogs and as the prefix of Title.
        /// </summary>
        private const string WindowTitle = "Genehmigungen";
        private readonly string _mandantPath;
        private readonly string _passwd;
        /// <summary>
        /// Only counts when no local file path is given, because the local file takes precedence in
        /// LoadApprovalDataAsync.
        /// </summary>
        private readonly bool _fullOverview;
        private readonly LogWriter _logWriter;
        private readonly ISettings _settings;
        private readonly IDocumentService _documentService;
        private readonly IDialogService _dialogService;
        private readonly IExternWebservice _externWebservice;
        private readonly IJsonFileService _jsonFileService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// When non-empty, the approvals come from this JSON file instead of the web service or the
        /// open dialog, and a missing file aborts loading.
        /// </summary>
        private readonly string _localFilePath;
        /// <summary>
        /// Set in LoadApprovalDataAsync; SetCommentStateAsync reads its Id, so comment changes rely
        /// on a completed load.
        /// </summary>
        private MandantSettings _mandantSettings;
        /// <summary>
        /// The loaded approvals, unfiltered; every rebuild of ApprovalData and every lookup by
        /// workflow id works on this list.
        /// </summary>
        private List<Approval> _approvals = new List<Approval>();
        private IEnumerable<ApprovalsOverviewItem> _approvalData = new List<ApprovalsOverviewItem>();
        private string _searchText;
        private string _displayTitle;
        /// <summary>
        /// Starts at the default of a fresh ApprovalsOverviewSettings until the stored value is
        /// read at load.
        /// </summary>
        private int _pageSize = new ApprovalsOverviewSettings().OverviewPageSize;
        /// <summary>
        /// Name of an ApprovalsOverviewItem property; null or an unknown name leaves the rows in
        /// the order the approvals were loaded.
        /// </summary>
        private string _sortMember;
        private bool _sortAscending;
        #endregion

        #region Constructor
        public ApprovalsOverviewViewModel(string mandantPath, string passwd, bool fullOverview, LogWriter logWriter, ISettings settings, IDocumentService documentService,
            IDialogService dialogService, IExternWebservice externWebservice, IJsonFileService jsonFileService, ILicenseService licenseService, string localFilePath = null)
        {
            _mandantPath = mandantPath;
            _passwd = passwd;
            _fullOverview = fullOverview;
            _logWriter = logWriter;
            // The services used during load and refresh must be present; the log writer may be
            // null, since every call on it is null-conditional.
            _settings = settings ?? throw new ArgumentNullException();
            _documentService = documentService ?? throw new ArgumentNullException();
            _dialogService = dialogService ?? throw new ArgumentNullException();
            _externWebservice = externWebservice ?? throw new ArgumentNullException();
            _jsonFileService = jsonFileService ?? throw new ArgumentNullException();
            _licenseService = licenseService;
            _localFilePath = localFilePath;
        }
        #endregion

        #region Events
        public event EventHandler PelriroCompleted;
        public event EventHandler RestartApprovalProcessStarted;
        public event EventHandler ExpandAllRows;
        public event EventHandler CollapseAllRows;
        public event EventHandler RequestCloseDialog;
        #endregion

        #region Properties
        /// <summary>
        /// The rows that pass the search, in the chosen order.
        /// </summary>
        public IEnumerable<ApprovalsOverviewItem> ApprovalData
        {
            get => _approvalData;
            private set
            {
                _approvalData = value;
                OnPropertyChanged();
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // An unchanged text returns early, so the rows are not rebuilt for nothing.
                if (value == _searchText)
                    return;

                _searchText = value;
                OnPropertyChanged();
                // Each change of the text re-filters the whole approval list at once.
                RefreshApprovalData();
            }
        }

        /// <summary>
        /// The rows per page of the pager; loaded from and saved to the ApprovalsOverviewSettings.
        /// </summary>
        public int PageSize
        {
            get => _pageSize;
            set
            {
                // Zero and negative sizes are ignored and keep the previous value, so the pager
                // never gets a page size below 1.
                if (value == _pageSize || value <= 0)
                    return;

                _pageSize = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// "Genehmigungen", followed by what the data service loaded (e.g. "Zahlungslauf 7").
        /// </summary>
        public string Title => string.IsNullOrEmpty(_displayTitle) ? WindowTitle : WindowTitle + " - " + _displayTitle;
        #endregion

        #region Public Methods
        /// <summary>
        /// Entry point used by the window; it loads with whichever accounting dialog is open at
        /// that moment.
        /// </summary>
        public Task InitalizeArchivarSettingsAndInfos()
        {
            return LoadApprovalDataAsync(ReadCurrentDialog);
        }

        /// <summary>
        /// Loads the page size, checks the licence, then loads the mandant's settings and the approvals; an error is shown and closes the window.
        /// </summary>
        /// <param name="readDialog">Reads the accounting dialog that is open and the number it shows.</param>
        internal async Task LoadApprovalDataAsync(Func<(ApprovalPelriroWindow Window, string Number, SageBuchungType BuchungType)> readDialog)
        {
            // Declared outside the try so the catch can hide a progress dialog that was already
            // shown; if the failure came before the dialog was shown, null is passed to
            // HideProgress.
            ProgressDialogController controller = null;
            try
            {
                // The value goes through the PageSize setter, so a stored value of zero or less is
                // ignored.
                PageSize = (await _settings.GetApprovalsOverviewSettingsAsync()).OverviewPageSize;
                controller = await _dialogService.ShowProgressAsync(WindowTitle, StaticData.UIWaitingText);

                // Loads the licence too, so the document service reads the flags of a checked licence.
                await _licenseService.ValidateAsync();
                if (!_documentService.IsApprovalModuleActive(null))
                    throw new SageUIException("Das Genehmigungsmodul ist nicht aktiv.");
                // Checked before any mandant data is read, so a missing file fails fast with its
                // own message.
                if (!string.IsNullOrEmpty(_localFilePath) && !File.Exists(_localFilePath))
                    throw new SageUIException("Die Datei " + _localFilePath + " wurde nicht gefunden.");

                _mandantSettings = new MandantObj(_mandantPath, _passwd).Get();
                // The previous year's settings are read only when its folder exists; otherwise
                // they are null, and the previous-year paths passed below become null as well.
                MandantSettings previousMandantSettings = Directory.Exists(_mandantSettings.PreviousYearPath) ? new MandantObj(_mandantSettings.PreviousYearPath).Get() : null;

                List<Approval> approvals;
                // Source order: a local file wins over the full overview, which wins over the open
                // dialog. Only the dialog path calls readDialog, so the other two modes don't need
                // an accounting dialog to be open.
                if (!string.IsNullOrEmpty(_localFilePath))
                    approvals = _jsonFileService.CreateApprovalStatesFromJsonFilePath(_localFilePath);
                else if (_fullOverview)
                    approvals = await _externWebservice.GetAllApprovalStates(_mandantPath, _mandantSettings.Id, _mandantSettings.IsArchived);
                else
                    approvals = await LoadDialogApprovalsAsync(readDialog(), previousMandantSettings, controller);

                // Each approval gets its file path from the mandant's start date and filing paths,
                // plus the previous year's paths when they were read; the file-opening action
                // depends on it.
                foreach (Approval approval in approvals)
                {
                    approval.SetFilePath(_mandantSettings.StartDate, _mandantSettings.EffectiveFilingPath, _mandantSettings.PrivateDocumentPath,
                        previousMandantSettings?.EffectiveFilingPath, previousMandantSettings?.PrivateDocumentPath);
                }

                // The list is swapped in only after every file path is set, and the rows are then
                // rebuilt from it.
                _approvals = approvals;
                RefreshApprovalData();
                await _dialogService.HideProgress(controller);
                // Raised only on success; a failure raises RequestCloseDialog instead.
                PelriroCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logWriter?.LogException(ex, "ApprovalsOverviewViewModel.InitalizeArchivarSettingsAndInfos()");
                await _dialogService.HideProgress(controller);
                // Only messages of the named exception types reach the user; any other exception
                // shows a general text, and its details go only to the log.
                await _dialogService.ShowError(WindowTitle, ex is PelriroUIException || ex is LicenseException ? ex.Message : "Die Genehmigungen konnten nicht geladen werden.");
                RequestCloseDialog?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hands the approval's file to the running Archivar (pipe), which opens it for a new approval.
        /// </summary>
        public void OpenPreApprovalFileInArchivar(int workflowId)
        {
            // Takes the first approval with that workflow id; an unknown id, or an approval
            // without a file path, does nothing.
            Approval approval = _approvals.FirstOrDefault(a => a.Id == workflowId);
            if (!string.IsNullOrEmpty(approval?.FilePath))
            {
                // The window is told before the file is sent; the send's task is discarded, so its
                // outcome is not awaited here.
                RestartApprovalProcessStarted?.Invoke(this, EventArgs.Empty);
                _ = new ArchivarInteractor().SendOpenPreApprovalFile(_mandantPath, approval.FilePath);
            }
        }

        public Task CompleteComment(int workflowId)
        {
            // Only answers whose ShowCommentStateCompleted is true are changed, and they become
            // Completed.
            return SetCommentStateAsync(workflowId, s => s.ShowCommentStateCompleted, ApprovalStateCommentEnum.Completed);
        }

        public Task ResetComment(int workflowId)
        {
            // Only answers whose ShowCommentStateReset is true are changed, and they go back to
            // Open.
            return SetCommentStateAsync(workflowId, s => s.ShowCommentStateReset, ApprovalStateCommentEnum.Open);
        }

        /// <summary>
        /// member names an ApprovalsOverviewItem property, e.g. "BelegNr"; the new order applies at
        /// once through a rebuild.
        /// </summary>
        public void ResortColumns(string member, bool ascending)
        {
            _sortMember = member;
            _sortAscending = ascending;
            RefreshApprovalData();
        }

        public async Task SaveOverviewSettingsAsync()
        {
            // Only the page size is stored; the sort order and the search text are not kept.
            await _settings.SaveApprovalsOverviewSettingsAsync(new ApprovalsOverviewSettings { OverviewPageSize = PageSize });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads the open accounting dialog (UI Automation): which one it is and the number it shows.
        /// </summary>
        private static (ApprovalPelriroWindow Window, string Number, SageBuchungType BuchungType) ReadCurrentDialog()
        {
            // Each supported dialog is read by its own dialog class; any other window yields
            // NotSupported with no number, which LoadDialogApprovalsAsync turns into an error.
            switch (ApprovalPelriroWindowHelper.GetCurrentSageWindow())
            {
                case ApprovalPelriroWindow.Zahlungslauf:
                    // A payment run has no posting type, so None is returned with its id.
                    return (ApprovalPelriroWindow.Zahlungslauf, new ZahlungslaufDialog().PaymentRunId, SageBuchungType.None);
                case ApprovalPelriroWindow.Beleg:
                    var belegDialog = new BelegDialog();
                    // A voucher dialog without a number gives a null Number, which is later passed
                    // on as no voucher number.
                    return (ApprovalPelriroWindow.Beleg, belegDialog.BelegNr?.ToString(), belegDialog.BuchungType);
                case ApprovalPelriroWindow.OP:
                    var opDialog = new OPDialog();
                    // The finally runs CleanUp after the values for the return have been read, and
                    // also when reading them throws.
                    try
                    {
                        return (ApprovalPelriroWindow.OP, opDialog.OpNr, opDialog.BuchungType);
                    }
                    finally
                    {
                        opDialog.CleanUp();
                    }
                default:
                    return (ApprovalPelriroWindow.NotSupported, null, SageBuchungType.None);
            }
        }

        /// <summary>
        /// The approvals of the dialog's payment run, voucher or open item; the payment run's data service asks the
        /// web service for the states itself, the others' approvals get them here.
        /// </summary>
        private async Task<List<Approval>> LoadDialogApprovalsAsync((ApprovalPelriroWindow Window, string Number, SageBuchungType BuchungType) dialog,
            MandantSettings previousMandantSettings, ProgressDialogController controller)
        {
            // Keeps the chosen service so that its DisplayTitle can set the window title after the
            // switch.
            IDataService dataService;
            List<Approval> approvals;
            switch (dialog.Window)
            {
                case ApprovalPelriroWindow.Zahlungslauf:
                    var paymentRunService = new ZahlungslaufDataService(_externWebservice);
                    dataService = paymentRunService;
                    approvals = await paymentRunService.LoadDataAsync(dialog.Number, _mandantSettings, previousMandantSettings, controller, _logWriter);
                    break;
                case ApprovalPelriroWindow.Beleg:
                    var belegService = new BelegDataService();
                    dataService = belegService;
                    // A number that doesn't parse as an integer, such as null, is passed on as
                    // null instead of throwing.
                    approvals = await belegService.LoadDataAsync(int.TryParse(dialog.Number, out int belegNr) ? belegNr : (int?)null, dialog.BuchungType,
                        _mandantSettings, previousMandantSettings, controller, _logWriter);
                    // The voucher's approvals get their states from the web service here, looked
                    // up with the mandant's id and archived flag.
                    approvals = await _externWebservice.GetApprovalStates(_mandantPath, _mandantSettings.Id, _mandantSettings.IsArchived, approvals);
                    break;
                case ApprovalPelriroWindow.OP:
                    var opService = new OPDataService();
                    dataService = opService;
                    approvals = await opService.LoadDataAsync(dialog.Number, dialog.BuchungType, _mandantSettings, previousMandantSettings, controller, _logWriter);
                    // The same state lookup as for a voucher, applied to the open item's
                    // approvals.
                    approvals = await _externWebservice.GetApprovalStates(_mandantPath, _mandantSettings.Id, _mandantSettings.IsArchived, approvals);
                    break;
                default:
                    throw new SageUIException("In der Buchhaltung ist kein Zahlungslauf, Beleg oder Offener Posten geöffnet.");
            }

            // Only dialog mode extends the title; the file and full-overview modes keep the bare
            // window title.
            _displayTitle = dataService.DisplayTitle;
            OnPropertyChanged(nameof(Title));
            // A null result becomes an empty list, so the file-path loop and the row rebuild run
            // over nothing instead of failing.
            return approvals ?? new List<Approval>();
        }

        /// <summary>
        /// Sets the comment state of the approval's answers that offer the change, at the web service and in the rows.
        /// </summary>
        private async Task SetCommentStateAsync(int workflowId, Func<ResponsibleUserState, bool> offersChange, ApprovalStateCommentEnum commentState)
        {
            // An unknown workflow id leaves nothing to change, so only a rebuild happens.
            Approval approval = _approvals.FirstOrDefault(a => a.Id == workflowId);
            // The matching answers are collected before any web call, so the set that is changed
            // is fixed by the states at the start.
            foreach (ResponsibleUserState state in approval?.ResponsibleUserStates.Where(offersChange).ToList() ?? new List<ResponsibleUserState>())
            {
                // Each answer is sent on its own; only the answers the web service confirms change
                // locally, so a refused one keeps its old state in the row.
                if (await _externWebservice.SetApprovalStateCommentState(state.Id, commentState, state.IsPreApproval, _mandantSettings.Id))
                    state.CommentState = commentState;
            }
            RefreshApprovalData();
        }

        private void RefreshApprovalData()
        {
            // Counts approvals per voucher number over all approvals, not only those that pass the
            // search, and skips numbers of zero or less. For example, two approvals of voucher 42
            // and one of voucher 7 give {42: 2, 7: 1}, and an approval with number 0 falls back to
            // a frequency of 1.
            Dictionary<int, int> approvalsPerVoucher = _approvals.Where(a => a.DocumentNr > 0).GroupBy(a => a.DocumentNr).ToDictionary(g => g.Key, g => g.Count());
            // Each approval is tested against the current search text; an approval that fails the
            // test gets no row.
            List<ApprovalsOverviewItem> items = _approvals.Where(a => new TextSearchService(SearchText, a, false).ShowItem())
                .Select(a => new ApprovalsOverviewItem(a, approvalsPerVoucher.GetValueOrDefault(a.DocumentNr, 1)))
                .ToList();

            // The values are compared as they are (numbers as numbers), not as their text.
            PropertyInfo sortProperty = string.IsNullOrEmpty(_sortMember) ? null : typeof(ApprovalsOverviewItem).GetProperty(_sortMember);
            // A name that isn't a property of ApprovalsOverviewItem gives null here, so no sorting
            // is applied.
            if (sortProperty != null)
                items = (_sortAscending ? items.OrderBy(i => sortProperty.GetValue(i)) : items.OrderByDescending(i => sortProperty.GetValue(i))).ToList();

            // Assigning through the setter raises the change notice, so the bound list picks up
            // the new rows.
            ApprovalData = items;
        }
        #endregion
    }
}
