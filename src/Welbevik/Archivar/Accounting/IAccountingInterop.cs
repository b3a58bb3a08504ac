using Welbevik.Archivar.Scan;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Welbevik.Archivar.Accounting
{
    /// <summary>
    /// Talks with the running accounting program: voucher numbers and files arrive from it, scanned
    /// values are typed into its dialogs.
    /// </summary>
    public interface IAccountingInterop
    {
        event EventHandler<DocumentIdentifierEventArgs> DocumentIdentifierReceived;

        event EventHandler<FilePathEventArgs> FilePathReceived;

        Task Setup();

        void Close();

        Task Send(DataField field, string value);

        Task SendQrData(DataField field, QrCodeScanResult scanResult);

        bool GenerateShortcutRegistryValues();

        Process GetSageProcess();
    }
}
