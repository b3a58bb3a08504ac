using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Pelriro.Auxiliary;
using Welbevik.Archivar.Sage50;
using Welbevik.Archivar.Sage50.Auxiliary;
using Welbevik.Archivar.Sage50.Shared;
using Welbevik.Archivar.Sage50.UI;
using Welbevik.Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace Welbevik.Archivar.Pelriro.Commands
{
    /// <summary>
    /// Stellt verschiedene Methoden zur Verfügung, welche von den FiBus Bausteinen von Sage100 KHK X3 aufgerufen werden können.
    /// </summary>
    /// <remarks>HINWEIS: Diese Datei NICHT wieder entfernen, sie wird NUR für VisBasic benötigt!</remarks>
    [ProgId("Archivar.SageCommands")]
    [ComVisible(true)]
    [Guid("e88c5441-9c1f-40d9-b8ec-88d01ead9fad")]
    [SuppressMessage("?", "IDE1006", Justification = "Klasse muss exakt so wie in VBA genutzt heißen -> Handler!")]
    [SuppressMessage("?", "S101", Justification = "Klasse muss exakt so wie in VBA genutzt heißen -> Handler!")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Handler
    {

        /// <summary>
        /// Shared by every call on this instance, including the work that runs on pool threads in
        /// OpenCurrentDocument and OpenDocument.
        /// </summary>
        readonly LogWriter _logWriter;

        //! Standard Konstruktor (wird von Sage verwendet)
        public Handler()
        {
            _logWriter = new LogWriter();
        }

        //! Konstruktor (nur für Unit-Test verwendet)
        public Handler(LogWriter writer)
        {
            _logWriter = writer;
        }

        /// <summary>
        /// Öffnet den Beleg aus der aktuell ausgewählten Sage-Maske.
        /// </summary>
        /// <param name="mandantPath">Der Pfad des Mandanten</param>
        /// <param name="pwd">Das Passwort des Mandanten</param>
        /// <returns>Key = Message || Value = FukturaMessageTitle; Wenn Key == null -> OK</returns>
        public async Task<KeyValuePair<string, string>> OpenCurrentDocument(string mandantPath, string pwd)
        {
            // The outer catch only guards starting the task; faults inside the lambda are turned
            // into an error pair by the inner catch, so a caller never sees an exception from this
            // method.
            try
            {
                return await Task.Run(async () =>
                {
                    try
                    {
                        _logWriter.Log("Commands.OpenCurrentDocument - mandantPath: {0}", mandantPath);

                        // Settings have to be loaded before BelegDialog and BelegOpener are used,
                        // because both run after this point on the same pool thread.
                        await ArchivarSettings.FastLoadAndSetSettings("OpenCurrentDocument");

                        string belegNrText = string.Empty;
                        // If no dialog exists, the method returns an error at once, and
                        // BelegOpener is never reached with an empty number.
                        if (BelegDialog.Exists)
                        {
                            belegNrText = new BelegDialog().BelegNr?.ToString() ?? "";
                        }
                        else
                        {
                            _logWriter.Log("Kein Dialog für das Auslesen von BelegNr gefunden!");
                            return new KeyValuePair<string, string>("Kein Dialog für das Auslesen von BelegNr gefunden.", "Fehler bei Dokument öffnen");
                        }

                        // A dialog whose BelegNr is null gives "" here and ends in the "could not
                        // be read" error, not in an open attempt.
                        if (!string.IsNullOrEmpty(belegNrText))
                        {
                            BelegOpenResult result = new BelegOpener(_logWriter, pwd).Open(mandantPath, belegNrText);
                            if (!result.Successful)
                                return new KeyValuePair<string, string>(result.Message, "Fehler bei Dokument öffnen");
                        }
                        else
                        {
                            _logWriter.Log("BelegNr konnte nicht ausgelesen werden (aus Beleg bearbeiten)");
                            return new KeyValuePair<string, string>("BelegNr konnte nicht ausgelesen werden.", "Fehler bei Dokument öffnen");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logWriter.LogException(ex, "Handler.OpenCurrentDocument() -> Fehler!");
                        return new KeyValuePair<string, string>("Es ist ein unerwarteter Fehler aufgetreten.", "Fehler bei Dokument öffnen");
                    }
                    // A default pair has Key == null, which the caller reads as success, as the
                    // returns doc states.
                    return new KeyValuePair<string, string>();
                });
            }
            catch (Exception)
            {
                // This also returns a default pair, so a failure that reaches this catch looks
                // like success to the caller.
                return new KeyValuePair<string, string>();
            }
        }

        /// <summary>
        /// Öffnet ein Beleg in Sage. 
        /// </summary>
        /// <param name="mandantPath">Der Pfad des Mandanten</param>
        /// <param name="docId">Die ID des zu öffnenden Dokuments (= Sage Belegnummer).</param>
        [SuppressMessage("?", "S6966", Justification = "CA -> nicht möglich!")]
        [SuppressMessage("?", "S3359", Justification = "CA -> nicht möglich!")]
        public void OpenDocument(string mandantPath, string docId)
        {
            try
            {
                // The task is not awaited: the COM caller returns at once, and errors from opening
                // are only written to the log.
                Task.Run(async () =>
                {
                    try
                    {
                        _logWriter.Log("Commands.OpenDocument - mandantPath: {0}, docId: {1}", mandantPath, docId);
                        // Settings have to be loaded before BelegOpener is used, as in OpenCurrentDocument.
                        await ArchivarSettings.FastLoadAndSetSettings("OpenDocument");
                        // A null password is passed here, unlike OpenCurrentDocument, which hands
                        // the mandant password to BelegOpener.
                        new BelegOpener(_logWriter, null).Open(mandantPath, docId);
                    }
                    catch (Exception ex)
                    {
                        _logWriter.LogException(ex, "Handler.OpenDocument() -> Fehler!");
                    }
                });
            }
            catch (Exception)
            {
                // darf nicht abgefangen werden, da es sonst beim Ausführen nicht abbricht!
            }
        }

        /// <summary>
        /// Öffnet die Übersicht "ExportNotCompletedInvoices" für den Export von Sage-Rechnungen, die ungebucht/nicht vollständig in FUK übermittelt wurden.
        /// </summary>
        /// <param name="mandantPath">Der Pfad des Mandanten der applikation eines dem mandantPath bekommen</param>
        /// <param name="pwd">Das Passwort des Mandanten</param>
        [SuppressMessage("?", "S2139", Justification = "BringWindowToFront soll im catch nicht erneut aufgerufen werden.")]
        public Window GetExportNotCompletedInvoicesWindow(string mandantPath, string pwd)
        {
            try
            {
                // Window creation runs through the WPF dispatcher when an Application exists, so
                // the view is built on the UI thread.
                return SafeFunctionExecution(() =>
                {
                    try
                    {
                        _logWriter.Log("Commands.ExportNotCompletedInvoices - mandantPath: {0}", mandantPath);

                        // The payment-run flag chooses the window title that is checked for an
                        // open instance, so the two variants of the export view can be open side
                        // by side.
                        bool isPaymentRun = global::Archivar.Pelriro.Commands.UI.Auxiliary.ApprovalPelriroWindowHelper.GetCurrentSageWindow() == global::Archivar.Pelriro.Commands.UI.Auxiliary.ApprovalPelriroWindow.Zahlungslauf;

                        // When a matching window is already open it is brought to the front and
                        // null is returned, so no second instance is created.
                        if (!IsExportViewAlreadyOpen(isPaymentRun, true))
                            return new global::Archivar.Pelriro.Commands.UI.ExportNotCompletedInvoicesView(mandantPath, pwd, isPaymentRun, _logWriter);
                    }
                    catch (Exception ex)
                    {
                        _logWriter.LogException(ex, "Commands.ExportNotCompletedInvoices() -> Fehler!");
                    }
                    return null;
                });
            }
            catch (Exception)
            {
                // darf nicht abgefangen werden, da es sonst beim Ausführen nicht abbricht!
            }
            return null;
        }

        /// <summary>
        /// Öffnet die Genehmigungsübersicht.
        /// </summary>
        /// <param name="mandantPath">Der Pfad des Mandanten</param>
        /// <param name="passwd">Das Passwort des Mandanten</param>
        /// <param name="fullOverview">(optional) gibt an ob die Genehmigungsübersicht maximiert angezeigt werden soll (alle Genehmigungen werden angezeigt).</param>
        /// <param name="useNewOverview">(optional) gibt an ob das neue Nested-View benutzt werden soll.</param>
        [SuppressMessage("?", "S2139", Justification = "BringWindowToFront soll im catch nicht erneut aufgerufen werden.")]
        public Window GetApprovalWindow(string mandantPath, string passwd, bool fullOverview, bool useNewOverview = true)
        {
            try
            {
                return SafeFunctionExecution(() =>
                {
                    try
                    {
                        _logWriter.Log("Commands.OpenApprovalWindow - mandantPath: {0}", mandantPath);

                        // Returns false when an approval process is already running, which brings
                        // that window to the front. Without a full overview, it also returns false
                        // when the current Sage window is not supported.
                        if (ShouldOpenApprovalView(fullOverview))
                        {
                            // The nested view is used only when both flags are set; every other
                            // case uses the classic ApprovalsView.
                            if (useNewOverview & fullOverview)
                                return new global::Archivar.Pelriro.Commands.UI.ApprovalsOverviewView(mandantPath, passwd, fullOverview, _logWriter);
                            else
                                return new global::Archivar.Pelriro.Commands.UI.ApprovalsView(mandantPath, passwd, fullOverview, _logWriter);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logWriter.LogException(ex, "Commands.OpenApprovalsWindow() -> Fehler!");
                    }
                    return null;
                });
            }
            catch (Exception)
            {
                // darf nicht abgefangen werden, da es sonst beim Ausführen nicht abbricht!
            }
            return null;
        }

        [SuppressMessage("?", "S2139", Justification = "BringWindowToFront soll im catch nicht erneut aufgerufen werden.")]
        public Window GetApprovalWindowFromFile(string localFilePath, string mandantPath)
        {
            try
            {
                return SafeFunctionExecution(() =>
                {
                    try
                    {
                        _logWriter.Log("Commands.OpenApprovalWindowFromFile - localFilePath: {0}", localFilePath);

                        // A missing file returns null with nothing logged except the entry line.
                        // The password is empty because the data comes from the file.
                        if (File.Exists(localFilePath))
                           return new global::Archivar.Pelriro.Commands.UI.ApprovalsView(mandantPath, "", true, _logWriter, localFilePath);
                    }
                    catch (Exception ex)
                    {
                        _logWriter.LogException(ex, "Commands.OpenApprovalsWindowFromFile() -> Fehler!");
                    }
                    return null;
                });
            }
            catch (Exception)
            {
                // darf nicht abgefangen werden, da es sonst beim Ausführen nicht abbricht!
            }
            return null;
        }
        #region Private

        [SuppressMessage("?", "S2139", Justification = "BringWindowToFront soll im catch nicht erneut aufgerufen werden.")]
        private bool ShouldOpenApprovalView(bool fullOverview)
        {
            // The duplicate check runs before any other check, so an open window is raised even
            // for a full-overview request.
            if (IsApprovalViewAlreadyOpen(true))
                    return false;

            if (fullOverview)
                    return true;

            return global::Archivar.Pelriro.Commands.UI.Auxiliary.ApprovalPelriroWindowHelper.GetCurrentSageWindow() != global::Archivar.Pelriro.Commands.UI.Auxiliary.ApprovalPelriroWindow.NotSupported;
        }

        [SuppressMessage("?", "S2304", Justification = "ApprovalsWindow wird mit Hilfe von Refelection gesucht!")]
        private bool IsApprovalViewAlreadyOpen(bool bringAlreadyOpenWindowToFront = false)
        {
            // This matches on the process name plus a title containing "Genehmigung", so a window
            // from a different process with a similar title can also count as open.
            List<Process> processes = ProcessHelper.GetProcesses("Archivar.Pelriro.App", true, new string[] { "Genehmigung" });
            // Achtung es kann das Fenster Sage.Classic.Portal.UserInterface.Registry.Search MainWindowTitle = "Genehmigungen" geben, dass hier inkludiert wird. 
            // Allerdings erfolgt dann im ArchivarProcess trotzdem ein erneutes aufrufen der Komponente, wo dann ok, da kein Fenster im Vordergrund gefunden wird und danach das neue geöffnet wird.

            Process? approvalProcess = processes?.FirstOrDefault();
            bool resultApprovalProcess = approvalProcess != null;

            // A non-short-circuit & is used here; the null check on approvalProcess still holds
            // because the right side is the bool computed above.
            if (bringAlreadyOpenWindowToFront & resultApprovalProcess)
            {
                WindowUtils.BringWindowToFront(approvalProcess!.MainWindowHandle);
            }

            processes?.ForEach(p => p.Dispose());
            return resultApprovalProcess;
        }

        [SuppressMessage("?", "S2139", Justification = "BringWindowToFront soll im catch nicht erneut aufgerufen werden.")]
        private bool IsExportViewAlreadyOpen(bool isPaymentRun, bool bringAlreadyOpenWindowToFront = false)
        {
            if (isPaymentRun)
                return WindowUtils.Exists(global::Archivar.Pelriro.Commands.UI.ExportNotCompletedInvoicesViewModel.TitlePaymentRun, bringAlreadyOpenWindowToFront);
            else
                return WindowUtils.Exists(global::Archivar.Pelriro.Commands.UI.ExportNotCompletedInvoicesViewModel.Title, bringAlreadyOpenWindowToFront);
        }

        /// <summary>
        /// Ruft die Funktion sicher auf (z. B. für das Öffnen von Forms mit UI-Inhalten).
        /// </summary>
        /// <param name="action">Die Funktion die ein Window zurückgibt</param>
        /// <returns>ein Window (kann null sein).</returns>
        [SuppressMessage("?", "CA1031:Keine allgemeinen Ausnahmetypen abfangen", Justification = "Sind beabsichtigt")]
        private Window SafeFunctionExecution(Func<Window> action)
        {
            // Without an Application, as in unit tests or a bare COM host, the function runs on
            // the calling thread, which then has to be an STA thread for WPF windows.
            if (Application.Current != null)
            {
                // Invoke blocks until the window has been built, so the caller gets the instance
                // and not a pending operation.
                return Application.Current.Dispatcher.Invoke(action);
            }
            else
            {
                return action.Invoke();
            }
        }
        #endregion
    }

}
