/*
 * Receives messages on a named pipe and relays them as events, and writes invoice number, amount
 * or QR data into whichever accounting dialog is open. The constructor starts Setup, which creates
 * the per-user ServerPipe and attaches ServerPipe_MessageReceived, so incoming messages turn into
 * FilePathReceived or DocumentIdentifierReceived events. Outgoing values go through Send or
 * SendQrData, which pick a setter by DataField and run it through SendData. SendData runs the
 * setter on its own thread and rethrows any failure to the awaiting caller.
 */
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Sage50.Shared;
using Welbevik.Archivar.Sage50.UI;
using Welbevik.Archivar.Scan;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Accounting.Pelriro
{
    public class AccountingInterop : IAccountingInterop
    {
        private readonly Task _initialization;
        ServerPipe _serverPipe;

        public AccountingInterop()
        {
            // Setup runs synchronously up to its await on Wait(), so _serverPipe is assigned and
            // the handler attached before the constructor returns. The remaining wait is held in
            // _initialization instead of being awaited here.
            _initialization = Setup();
        }

        public event EventHandler<DocumentIdentifierEventArgs> DocumentIdentifierReceived;
        public event EventHandler<FilePathEventArgs> FilePathReceived;

        public async Task Setup()
        {
            // The pipe name is derived from the current Windows user name, so each user gets a
            // separate pipe, and a sender must compute the same name to reach it.
            var pipeBaseName = StringHashEx.GetHashString(Environment.UserName);
            _serverPipe = new ServerPipe(pipeBaseName + "-nr", string.Empty);
            _serverPipe.MessageReceived += ServerPipe_MessageReceived;

            await _serverPipe.Wait();
        }

        public void Close()
        {
            // Only detaches the handler, so later pipe messages no longer raise events, while the
            // pipe object itself stays in _serverPipe.
            _serverPipe.MessageReceived -= ServerPipe_MessageReceived;
        }

        public async Task Send(DataField field, string value)
        {
            // A null or empty value sends nothing, and any field other than InvoiceNumber or
            // InvoiceCost is ignored without an error.
            if (string.IsNullOrEmpty(value))
                return;

            if (field == DataField.InvoiceNumber)
            {
                await this.SendData(() => this.SetInvoiceNr(value));
            }
            else if (field == DataField.InvoiceCost)
            {
                await this.SendData(() => this.SetCost(value));
            }
        }

        public async Task SendQrData(DataField field, QrCodeScanResult scanResult)
        {
            // A missing scan result or one without FullData is dropped silently, and only
            // DataField.QrCode leads to a transfer.
            if (string.IsNullOrEmpty(scanResult?.FullData))
                return;

            if (field == DataField.QrCode)
            {
                await this.SendData(() => SetQr(scanResult));
            }
        }

        public bool GenerateShortcutRegistryValues()
        {
            return new AnpassenDialog().OpenAndCloseForGeneratingRegistryShortcuts();
        }

        public Process GetSageProcess()
        {
            return SageWindow.FindRunningProcess();
        }

        /// <summary>
        /// The receipt dialog takes priority: the bank connection dialog only gets the data when no
        /// receipt dialog exists, and with neither open a UIScanException reaches the caller
        /// through SendData.
        /// </summary>
        internal static void SetQr(QrCodeScanResult scanResult)
        {
            if (BelegDialog.Exists)
            {
                var d = new BelegDialog();
                d.Qr = scanResult;
            }
            else if (BankverbindungDialog.Exists)
            {
                var d = new BankverbindungDialog();
                d.QR = scanResult;
            }
            else
            {
                // The currency and amount are joined and then trimmed, so an empty currency with
                // AmountDisplay "10.00" appears as "10.00" rather than " 10.00".
                throw new UIScanException(string.Format("Kein Infoniqa-Fenster (Beleg oder Bankverbindung) zum Übertragen des QR-Codes ({0}, {1}) gefunden.",
                    scanResult.CreditorName, (scanResult.Currency + " " + scanResult.AmountDisplay).Trim()));
            }
        }

        private void SetInvoiceNr(string invoiceNr)
        {
            if (BelegDialog.Exists)
            {
                var d = new BelegDialog();
                d.OpNr = invoiceNr;
            }
            else
            {
                throw new UIScanException(string.Format("Infoniqa Beleg-Fenster zum Übertragen der Rechnungsnummer ({0}) wurde nicht gefunden.", invoiceNr));
            }
        }

        private void SetCost(string cost)
        {
            // Parsing uses the current culture with thousands separators allowed, so "12,50"
            // becomes 12.50 under a German culture but 1250 under an English one. Text that does
            // not parse throws before any dialog is checked.
            if (decimal.TryParse(cost, out var costDecimal))
            {
                if (BelegDialog.Exists)
                {
                    var d = new BelegDialog();
                    d.Cost = costDecimal;
                }
                else
                {
                    throw new UIScanException(string.Format("Infoniqa Beleg-Fenster zum Übertragen des Betrags ({0}) wurde nicht gefunden.", cost));
                }
            }
            else
            {
                throw new UIScanException(string.Format("Betrag konnte nicht in eine Zahl umgewandelt werden. Wert: {0}", cost));
            }
        }

        /// <summary>
        /// The caller awaits a thread-pool task, which starts a dedicated highest-priority thread
        /// for the action and blocks on Join until it ends. Exceptions from either level are stored
        /// in the shared local instead of being lost on the other thread.
        /// </summary>
        private async Task SendData(Action baseAction)
        {
            Exception exception = null;

            await Task.Run(() =>
            {
                try
                {
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            baseAction();
                        }
                        catch (Exception ex) { exception = ex; }
                    })
                    { Priority = ThreadPriority.Highest };

                    thread.Start();
                    thread.Join();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            // Rethrowing after the await means a UIScanException from SetQr, SetInvoiceNr or
            // SetCost reaches the caller of Send or SendQrData.
            if (exception != null)
            {
                throw exception;
            }
        }

        private void ServerPipe_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Message))
                return;

            // The split is limited to three parts, so the last part may itself contain semicolons.
            // For example "SetBeleg;A;B;C" gives ["SetBeleg", "A", "B;C"].
            var infos = e.Message.Split(new[] { ';' }, 3);
            string messageType = infos[0];

            if (!string.IsNullOrEmpty(messageType))
            {
                if (messageType == "OpenPreApprovalFile")
                {
                    // The event arguments take the third part first and the second part after it,
                    // which is the reverse of their order in the message. The same holds for
                    // SetBeleg below.
                    FilePathReceived?.Invoke(this, new FilePathEventArgs(infos[2], infos[1]));
                }
                else if (messageType == "SetBeleg")
                {
                    DocumentIdentifierReceived?.Invoke(this, new DocumentIdentifierEventArgs(infos[2], infos[1]));
                }
            }
        }
    }
}
