/*
 * Bridges the accounting integration to a separate helper executable over a pair of named pipes.
 * Setup runs from the constructor and is not awaited there. It creates the server pipe, starts the
 * helper if its file exists, and then subscribes to incoming messages. Outgoing fields are written
 * to the pipe as "id=value" text, while QR slips are typed in through AccountingInterop instead.
 * Incoming semicolon-separated commands are turned into FilePathReceived or
 * DocumentIdentifierReceived events.
 */
using Welbevik.Archivar.IO.Pipes;
using Welbevik.Archivar.Sage50.Shared;
using Welbevik.Archivar.Sage50.UI;
using Welbevik.Archivar.Scan;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Accounting.Pelriro
{
    public class PipeInterop : IAccountingInterop
    {
        private readonly string _interopExePath;
        private readonly Task _initialization;
        private ServerPipe _serverPipe;

        public PipeInterop(string interopExePath)
        {
            this._interopExePath = interopExePath ?? throw new ArgumentNullException();
            // Setup runs synchronously up to its first await, so _serverPipe is already assigned
            // when the constructor returns; the rest continues in the stored task.
            this._initialization = Setup();
        }

        public async Task Setup()
        {
            // Both pipe names share a base built from a hash of the current user name, with the
            // suffixes "-nr" and "-data".
            string pipeBaseName = $"{Environment.UserName.GetHashString()}";
            this._serverPipe = new ServerPipe($"{pipeBaseName}-nr", $"{pipeBaseName}-data");

            // If the executable is missing, no process is started and MessageReceived is never
            // subscribed, so neither event is raised.
            if (File.Exists(_interopExePath))
            {
                await Task.Run(() =>
                {
                    var startInfo = new ProcessStartInfo
                    {
                        UseShellExecute = false,
                        FileName = this._interopExePath
                    };
                    // Disposing the Process object releases only the handle; the started program
                    // keeps running.
                    using (var proc = Process.Start(startInfo))
                    {
                        ChildProcessTracker.AddProcess(proc);
                    }
                });

                this._serverPipe.MessageReceived += this.ServerPipe_MessageReceived;
                await this._serverPipe.Wait();
            }
        }

        public event EventHandler<DocumentIdentifierEventArgs> DocumentIdentifierReceived;
        public event EventHandler<FilePathEventArgs> FilePathReceived;

        private async Task SendViaPipe(DataField field, string value)
        {
            // Fields other than DocumentIdentifier and VendorNumber leave id null and are dropped
            // without sending anything.
            int? id = null;

            switch (field)
            {
                case DataField.DocumentIdentifier:
                    id = 0;
                    break;
                case DataField.VendorNumber:
                    id = 1;
                    break;
                default:
                    break;
            }

            if (id != null)
            {
                // For example, VendorNumber with value "4711" is sent as "1=4711".
                string message = $"{id}={value}";
                await this._serverPipe.Send(message);
            }
        }

        public void Close()
        {
            // Only detaches the handler; the pipe and the helper process are left as they are.
            this._serverPipe.MessageReceived -= this.ServerPipe_MessageReceived;
        }

        public async Task Send(DataField field, string value)
        {
            // Null or empty values are never sent, so the receiver does not get "id=" with nothing
            // after it.
            if (String.IsNullOrEmpty(value))
                return;

            await this.SendViaPipe(field, value);
        }

        /// <summary>
        /// The helper's data pipe has no id for a QR slip, so it is typed into the accounting
        /// program's dialogs here, as AccountingInterop does.
        /// </summary>
        public Task SendQrData(DataField field, QrCodeScanResult scanResult)
        {
            if (field != DataField.QrCode || string.IsNullOrEmpty(scanResult?.FullData))
                return Task.CompletedTask;

            return Task.Run(() => AccountingInterop.SetQr(scanResult));
        }

        public bool GenerateShortcutRegistryValues()
        {
            return new AnpassenDialog().OpenAndCloseForGeneratingRegistryShortcuts();
        }

        public Process GetSageProcess()
        {
            return SageWindow.FindRunningProcess();
        }

        private void ServerPipe_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Message))
                return;

            // The limit of 3 keeps any further semicolons in the last part, so "SetBeleg;M;A;B"
            // gives mandant path "M" and identifier "A;B".
            var splitInfos = e.Message.Split(new[] { ';' }, 3);

            var command = splitInfos[0];

            if (!String.IsNullOrEmpty(command))
            {
                switch (command)
                {
                    case "OpenPreApprovalFile":
                        {
                            // Messages carry the mandant path second and the file path third, the
                            // reverse of the constructor's argument order.
                            string filePath = splitInfos[2];
                            string mandantPath = splitInfos[1];
                            var args = new FilePathEventArgs(filePath, mandantPath);
                            this.FilePathReceived?.Invoke(this, args);
                            break;
                        }
                    case "SetBeleg":
                        {
                            string documentIdentifier = splitInfos[2];
                            string mandantPath = splitInfos[1];

                            this.DocumentIdentifierReceived?.Invoke(this, new DocumentIdentifierEventArgs(documentIdentifier, mandantPath));
                            break;
                        }
                    default:
                        break;
                }
            }
        }
    }
}
