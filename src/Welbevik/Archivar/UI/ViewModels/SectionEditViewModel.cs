/*
 * View model behind a PDF section editor's toolbar. Choosing a tool through ToolBarCommand sets
 * ActiveToolBarCommand, which clears the earlier selection state, then enables page or area
 * selection in the PDF interactor and remembers which DataField the next scan fills. The view then
 * calls ScanAsync with a selected rectangle or ScanQrCode with a page bitmap. Each of these
 * consumes the remembered field, disarms the tool, runs the text or QR scan service, and either
 * passes a non-empty result to the accounting interop or shows an error. A mediator message on
 * document opening records whether the file is a pre-approval file, opens it and refreshes the
 * command availability properties.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using Archivar.UI.Models;
using Welbevik.Archivar.Accounting;
using Welbevik.Archivar.Auxiliary;
using Welbevik.Archivar.Scan;
using Welbevik.Archivar.Services;
using Welbevik.Archivar.UI.Models;
using Welbevik.Archivar.UIServices;
using Welbevik.Framework.UI.Commands;
using Welbevik.Framework.UI.MVVM;

namespace Welbevik.Archivar.UI.ViewModels
{
    public class SectionEditViewModel : ViewModelBase
	{
		private readonly IDocumentService _documentService;
		private readonly ITextScanService _textScanService;
		private readonly IAccountingInterop _accountingInterop;
		private readonly IQrScanService _qrScanService;
		private readonly IDialogService _dialogService;
		private readonly IPdfInteractor _pdfInteractor;
		private ToolbarBarCommandEnum _activeToolBarCommand;
		private bool _isScanning;
		/// <summary>
		/// Null while no scan tool is armed; set by OnToolBarCommandChanged and cleared by Reset.
		/// </summary>
		private DataField? _currentDataField;

		public SectionEditViewModel(IDocumentService documentService, ITextScanService textScanService, IAccountingInterop accountingInterop, IQrScanService qrScanService, IDialogService dialogService, IPdfInteractor pdfInteractor)
		{
			_documentService = documentService ?? throw new ArgumentNullException();
			_textScanService = textScanService ?? throw new ArgumentNullException();
			_accountingInterop = accountingInterop ?? throw new ArgumentNullException();
			_qrScanService = qrScanService ?? throw new ArgumentNullException();
			_dialogService = dialogService ?? throw new ArgumentNullException();
			_pdfInteractor = pdfInteractor ?? throw new ArgumentNullException();
			// The parameter must unbox to ToolbarBarCommandEnum.
			ToolBarCommand = new RelayCommand(command => ActiveToolBarCommand = (ToolbarBarCommandEnum)command);
			Register();
		}

		/// <summary>
		/// Arms the tool given as parameter; the view's menu items pass their ToolbarBarCommandEnum.
		/// </summary>
		public System.Windows.Input.ICommand ToolBarCommand { get; }

		public ToolbarBarCommandEnum ActiveToolBarCommand
		{
			get { return _activeToolBarCommand; }
			set
			{
				// Choosing the active tool again does nothing, so the armed field and selection
				// mode stay as they are.
				if (value == _activeToolBarCommand)
					return;
				_activeToolBarCommand = value;
				OnToolBarCommandChanged();
				OnPropertyChanged();
			}
		}

		public bool CanPerformCommand => _pdfInteractor.IsFileOpen;

		/// <summary>
		/// Stays false for pre-approval files even when a file is open.
		/// </summary>
		public bool CanPerformPageCommands => CanPerformCommand && !IsPreApprovalFile;

		public bool IsScanning
		{
			get { return _isScanning; }
			set
			{
				if (value == _isScanning)
					return;
				_isScanning = value;
				OnPropertyChanged();
			}
		}

		private bool IsPreApprovalFile { get; set; }

		public async Task<ScanQrCodeResultEnum> ScanQrCode(string filename, int pageIndex, Bitmap bitmap, bool isRetry)
		{
			// If this is not a retry and no field is armed, nothing is scanned and Success is
			// returned.
			if (!isRetry && ! _currentDataField.HasValue)
				return ScanQrCodeResultEnum.Success;
			IsScanning = true;
			try
			{
				// The field is read before disarming, because setting None runs Reset, which
				// clears _currentDataField. A retry always scans for a QR code.
				var dataField = isRetry ? DataField.QrCode : _currentDataField!.Value;
				if (!isRetry)
					ActiveToolBarCommand = ToolbarBarCommandEnum.None;
				// If a field other than QrCode is armed, the tool is disarmed but nothing is
				// scanned, and Success is returned.
				if (dataField == DataField.QrCode)
				{
					var res = await _qrScanService.Scan(bitmap, pageIndex, filename);
					Debug.WriteLine("Ausgelesener QRCode: " + res?.FullData);
					
					if (string.IsNullOrEmpty(res?.FullData))
					{
						// Only a retry shows the dialog; a first attempt with no data returns
						// NoCodeFound so the caller can decide whether to retry.
						if (isRetry)
							await _dialogService.ShowError("Fehler beim Auslesen", "Es wurde kein QR-Code gefunden!", 0, true);
						else return ScanQrCodeResultEnum.NoCodeFound;
					}
					else
					{
						await _accountingInterop.SendQrData(dataField, res);
					}
				}
			}
			catch (UIScanException ex)
			{
				// Only these two exception types are shown and end in Success; any other exception
				// propagates after the finally block.
				await _dialogService.ShowMessage("Fehler beim Auslesen", ex.Message);
			}
			catch (PelriroUIException ex)
			{
				await _dialogService.ShowMessage("Fehler beim Auslesen", ex.Message);
			}
			finally
			{
				// Runs on every path, including the early NoCodeFound return and unhandled exceptions,
				// so the busy flag never stays set.
				IsScanning = false;
			}

			return ScanQrCodeResultEnum.Success;
		}
		
		public async Task ScanAsync(int PageIndex, Rectangle rect)
		{
			// Returns without scanning when no field is armed, for example when a page-selection
			// tool is active.
			if (!_currentDataField.HasValue)
				return;
			IsScanning = true;
			try
			{
				var dataField = _currentDataField!.Value;
				// As in ScanQrCode, the local copy survives the Reset that this assignment
				// triggers.
				ActiveToolBarCommand = ToolbarBarCommandEnum.None;
				var res = await _textScanService.ScanAsync(_documentService.FilePath, PageIndex, rect, dataField);
				Debug.WriteLine("Ausgelesener Wert: " + res);
				if (string.IsNullOrEmpty(res))
				{
					// Every field except InvoiceNumber gets the amount wording.
					var msg = "kein Betrag";
					if (dataField == DataField.InvoiceNumber) msg = "keine Rechnungsnummer";
					await _dialogService.ShowError("Fehler beim Auslesen", "Es wurde " + msg + " im ausgewählten Bereich gefunden!", 0, true);
				}
				else
				{
					await _accountingInterop.Send(dataField, res);
				}
			}
			catch (UIScanException ex)
			{
				await _dialogService.ShowMessage("Fehler beim Auslesen", ex.Message);
			}
			catch (PelriroUIException ex)
			{
				await _dialogService.ShowMessage("Fehler beim Auslesen", ex.Message);
			}
			finally
			{
				IsScanning = false;
			}
		}
		
		/// <summary>
		/// Runs on every tool change, including the change to None, so each tool starts from no
		/// selection mode and no armed field.
		/// </summary>
		public void Reset()
		{
			_pdfInteractor.PageSelectionEnabled = false;
			_pdfInteractor.AreaSelectionEnabled = false;
			_currentDataField = null;
		}

		private void OnToolBarCommandChanged()
		{
			Reset();
			// The page-selection tools leave _currentDataField null, so page clicks made with them
			// lead ScanQrCode to return Success without scanning.
			if (ActiveToolBarCommand == ToolbarBarCommandEnum.FirstPageSelection ||
			    ActiveToolBarCommand == ToolbarBarCommandEnum.LastPageSelection ||
			    ActiveToolBarCommand == ToolbarBarCommandEnum.RemovePageSelection)
			{
				_pdfInteractor.PageSelectionEnabled = true;
			}
			else if (ActiveToolBarCommand == ToolbarBarCommandEnum.SelectCost)
				InitiateScan(DataField.InvoiceCost);
			else if (ActiveToolBarCommand == ToolbarBarCommandEnum.SelectInvoiceNr)
				InitiateScan(DataField.InvoiceNumber);
			else if (ActiveToolBarCommand == ToolbarBarCommandEnum.SelectQrCode)
			{
				// The QR tool uses page selection rather than area selection because its scan
				// works on a whole page bitmap.
				_currentDataField = DataField.QrCode;
				_pdfInteractor.PageSelectionEnabled = true;
			}
		}

		private void InitiateScan(DataField dataField)
		{
			_currentDataField = dataField;
			_pdfInteractor.AreaSelectionEnabled = true;
		}

		/// <summary>
		/// The payload is ignored unless it is OnDocumentOpenedArgs. The interactor opens the path
		/// as the document service reports it back after SetFilePath.
		/// </summary>
		private async void SectionEditViewModel_OnDocumentOpening(object args)
		{
			if (args is OnDocumentOpenedArgs odoArgs)
			{
				IsPreApprovalFile = odoArgs.IsPreApprovalFile;
				_documentService.SetFilePath(odoArgs.Path, odoArgs.IsPreApprovalFile);
				await _pdfInteractor.Open(_documentService.FilePath, odoArgs.IsPreApprovalFile);
				// Both properties depend on IsFileOpen, which raises no notification here, so they
				// are raised once Open has finished.
				OnPropertyChanged(nameof(CanPerformCommand));
				OnPropertyChanged(nameof(CanPerformPageCommands));
			}
		}

		private void Register()
		{
			Mediator.Register(MediatorToken.DocumentOpening(), SectionEditViewModel_OnDocumentOpening);
		}

		/// <summary>
		/// Removes the handler that Register added, using the same token.
		/// </summary>
		private void Unregister()
		{
			Mediator.Unregister(MediatorToken.DocumentOpening(), SectionEditViewModel_OnDocumentOpening);
		}
	}
}
