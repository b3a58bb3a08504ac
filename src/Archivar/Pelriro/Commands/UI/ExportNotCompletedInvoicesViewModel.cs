/*
 * Runs one export at a time. ExportAsync reads the mandant settings, then either collects the
 * postings without a filed document or loads the payment run shown in the accounting program, and
 * hands the rows to the Syncfusion export, which writes .xlsx or .pdf. The ledger checkboxes
 * decide which kinds of posting are read and listed. For SQL mandants the postings come from a
 * database extractor, otherwise from KreditorsObj; the reader in use is kept in a field so Cancel
 * can set its abort flag while IsBusy is true. StatusText reports the outcome instead of an error
 * dialog.
 */
using Archivar.Sage50.Commands.Data;
using Archivar.Sage50.Commands.UI.Auxiliary;
using Welbevik.Archivar;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.DataExtern.Webservice;
using Welbevik.Archivar.Ext.Syncfusion;
using Welbevik.Archivar.Pelriro;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.InfoniqaDb;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using KreditorsObj = Welbevik.Archivar.Pelriro.KreditorsObj;

namespace Archivar.Pelriro.Commands.UI
{
    /// <summary>
    /// Exports the postings that carry their voucher number as DocId but have no filed PDF (one sheet per ledger),
    /// or the invoices of the payment run open in the accounting program, to an .xlsx or .pdf file.
    /// </summary>
    public class ExportNotCompletedInvoicesViewModel : ViewModelBase
    {
        public const string Title = "Export unvollständige Buchungen";
        public const string TitlePaymentRun = "Export Zahlungslauf";

        private readonly string _mandantPath;
        private readonly string _pwd;
        private readonly LogWriter _logWriter;
        private readonly IExternWebservice _webservice;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Kept so that Cancel can reach the reader of a running export; it is set when that export
        /// starts reading.
        /// </summary>
        private KreditorsObj _kreditorsObj;
        private NotCompletedInvoiceDataExtractor _sqlExtractor;
        private string _exportFilePath;
        private string _statusText;

        public ExportNotCompletedInvoicesViewModel(string mandantPath, string pwd, bool isPaymentRun, LogWriter logWriter, IExternWebservice webservice, IDialogService dialogService)
        {
            _mandantPath = mandantPath;
            _pwd = pwd;
            IsPaymentRun = isPaymentRun;
            _logWriter = logWriter;
            _webservice = webservice;
            _dialogService = dialogService;

            // Export is allowed only when no export is running and a target path is set.
            ExportCommand = new RelayCommand(async param => await ExportAsync(), param => !IsBusy && !string.IsNullOrEmpty(ExportFilePath));
            CancelCommand = new RelayCommand(param => Cancel());
        }

        public event EventHandler RequestClose;

        public bool IsPaymentRun { get; }

        public bool IsNotCompletedExport => !IsPaymentRun;

        public string WindowTitle => IsPaymentRun ? TitlePaymentRun : Title;

        /// <summary>
        /// Kreditor postings are selected by default; the other kinds start unticked.
        /// </summary>
        public bool ExportKreditors { get; set; } = true;

        public bool ExportDebitors { get; set; }

        public bool ExportFibus { get; set; }

        /// <summary>
        /// Postings of origin 3 (assets), listed on their own sheet.
        /// </summary>
        public bool ExportOthers { get; set; }

        /// <summary>
        /// Passed to whichever posting reader runs; the payment run export doesn't use it.
        /// </summary>
        public bool IncludePaymentRuns { get; set; }

        /// <summary>
        /// The target file; its extension (.xlsx or .pdf) chooses the format.
        /// </summary>
        public string ExportFilePath
        {
            get => _exportFilePath;
            set
            {
                _exportFilePath = value;
                OnPropertyChanged();
            }
        }

        public string StatusText
        {
            get => _statusText;
            private set
            {
                _statusText = value;
                OnPropertyChanged();
            }
        }

        public ICommand ExportCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Reads the mandant's settings, gathers the postings and writes the file. False when nothing was written
        /// (unknown extension, aborted or failed); StatusText tells why.
        /// </summary>
        public async Task<bool> ExportAsync()
        {
            // IsBusy changes both the command's CanExecute and the meaning of Cancel for the whole
            // run; the finally always resets it, also after an error.
            IsBusy = true;
            StatusText = "Export läuft...";
            try
            {
                // The settings are read on a worker thread so the window stays responsive.
                var settings = await Task.Run(() => new MandantObj(_mandantPath, _pwd).Get());
                var filingPath = new PelriroFilingPath { MandantFilingPath = settings.EffectiveFilingPath, PrivateMandantFilingPath = settings.PrivateDocumentPath };

                var exported = IsPaymentRun
                    ? await ExportPaymentRunAsync(settings, filingPath)
                    : await ExportNotCompletedAsync(settings, filingPath);

                // A false result covers an unknown extension, an abort or no data; the message
                // names all of these because the export result doesn't say which one happened.
                StatusText = exported ? "Export gespeichert: " + ExportFilePath : "Es wurde nichts exportiert (nur .xlsx oder .pdf, oder abgebrochen).";
                return exported;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the message goes to StatusText and the result is
                // false.
                _logWriter?.LogException(ex, "ExportNotCompletedInvoicesViewModel.ExportAsync() -> Fehler!");
                StatusText = "Fehler beim Export: " + ex.Message;
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task<bool> ExportNotCompletedAsync(MandantSettings settings, PelriroFilingPath filingPath)
        {
            // Only ticked kinds are added, so with every box cleared the list of kinds is empty.
            var options = new ExportNotCompletedInvoicesOptions { ExportFilePath = ExportFilePath, FilingPath = filingPath };
            if (ExportKreditors) options.ExportBuchungTypes.Add(PelriroBuchungType.Kreditors);
            if (ExportDebitors) options.ExportBuchungTypes.Add(PelriroBuchungType.Debitors);
            if (ExportFibus) options.ExportBuchungTypes.Add(PelriroBuchungType.Fibu);
            if (ExportOthers) options.ExportBuchungTypes.Add(PelriroBuchungType.Anlagen);

            List<PelriroBuchung> buchungen;
            // SQL mandants are read through the extractor, which takes the flags itself; its rows
            // are copied into PelriroBuchung, and the type is cast by its numeric value.
            if (settings.IsSqlMandant)
            {
                _sqlExtractor = new NotCompletedInvoiceDataExtractor(settings, _logWriter);
                var sageBuchungen = await _sqlExtractor.GetNotCompletedBuchungenWithoutDocumentAsync(ExportKreditors, ExportDebitors, ExportFibus, ExportOthers, IncludePaymentRuns);
                buchungen = sageBuchungen?.Select(b => new PelriroBuchung
                {
                    DocumentNr = b.DocumentNr,
                    InvoiceNr = b.InvoiceNr,
                    Vendor = b.Vendor,
                    InvoiceDate = b.InvoiceDate,
                    Currency = b.Currency,
                    Amount = b.Amount,
                    Type = (PelriroBuchungType)b.Type
                }).ToList();
            }
            else
            {
                _kreditorsObj = new KreditorsObj(_mandantPath, _pwd, filingPath, ExportKreditors, ExportDebitors, ExportFibus, ExportOthers, _logWriter);
                // This reader is synchronous, so it runs on a worker thread.
                buchungen = await Task.Run(() => _kreditorsObj.GetNotCompletedBuchungenWithoutDocument(IncludePaymentRuns));
            }

            // A null list writes nothing and returns false.
            return buchungen != null && SyncfusionDataExport.ExportNotCompletedInvoices(options, buchungen);
        }

        /// <summary>
        /// The payment run shown in the accounting program's dialog, with each invoice's approval state and a link to its file.
        /// </summary>
        private async Task<bool> ExportPaymentRunAsync(MandantSettings settings, PelriroFilingPath filingPath)
        {
            // The previous year is read only when its path is set, and then with the same password
            // as the current year.
            var previousSettings = string.IsNullOrEmpty(settings.PreviousYearPath) ? null : await Task.Run(() => new MandantObj(settings.PreviousYearPath, _pwd).Get());
            var dataService = new ZahlungslaufDataService(_webservice);

            // The progress dialog is hidden in the finally, so a failing load doesn't leave it
            // open; the exception then reaches ExportAsync.
            var controller = await _dialogService.ShowProgressAsync(TitlePaymentRun, "");
            List<Approval> approvals;
            try
            {
                approvals = await dataService.LoadDataAsync(settings, previousSettings, controller, _logWriter);
            }
            finally
            {
                await _dialogService.HideProgress(controller);
            }

            // Turns each approval state into the converter's display text for the export column.
            var stateConverter = new ApprovalToTooltipConverter();
            var invoices = (approvals ?? new List<Approval>()).Select(a =>
            {
                // The file path is resolved for each approval before the existence check below; a
                // missing file gets no link.
                a.SetFilePath(settings.StartDate, settings.EffectiveFilingPath, settings.PrivateDocumentPath, previousSettings?.EffectiveFilingPath, previousSettings?.PrivateDocumentPath);
                var state = (string)stateConverter.Convert(a.State, typeof(string), null, CultureInfo.CurrentCulture);
                // A missing display amount is exported as 0. Each answer becomes one line of the
                // form "name: comment", trimmed, so an empty comment leaves just the name and the
                // colon.
                return new PelriroBuchungWithFilePath
                {
                    DocumentNr = a.DisplayDocumentNr,
                    InvoiceNr = a.InvoiceNr,
                    Vendor = a.Vendor,
                    InvoiceDate = a.InvoiceDate,
                    Currency = a.Currency,
                    Amount = a.DisplayAmount ?? 0,
                    Saldo = a.Saldo,
                    ApprovalState = state,
                    FilePath = File.Exists(a.FilePath) ? new Hyperlink(a.FilePath, Path.GetFileName(a.FilePath)) : null,
                    ApprovalExcelComment = string.Join(Environment.NewLine, a.ResponsibleUserStates.Select(r => (r.Name + ": " + r.DisplayComment).Trim()))
                };
            }).ToList();

            // The data service's DisplayTitle, set during its load, goes into the options
            // alongside the path.
            var options = new ExportPaymentRunInvoicesOptions { ExportFilePath = ExportFilePath, DisplayTitle = dataService.DisplayTitle, FilingPath = filingPath };
            return SyncfusionDataExport.ExportPaymentRunInvoices(options, invoices);
        }

        /// <summary>
        /// While an export runs, stops the reading of postings; otherwise closes the window.
        /// </summary>
        private void Cancel()
        {
            // While busy, Cancel only sets the abort flags of readers already created; the payment
            // run export has no flag here, so it keeps running.
            if (IsBusy)
            {
                if (_kreditorsObj != null) _kreditorsObj.AbortProcessing = true;
                if (_sqlExtractor != null) _sqlExtractor.AbortProcessing = true;
                return;
            }

            // Without a running export, Cancel closes the window through the view's handler.
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
