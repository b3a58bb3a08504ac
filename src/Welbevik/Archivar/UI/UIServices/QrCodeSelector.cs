namespace Welbevik.Archivar.UI.UIServices
{
  using Welbevik.Archivar.Scan;
  using Welbevik.Archivar.UI.Views;
  using System.Collections.Generic;
  using System.Windows;

  public class QrCodeSelector : IQrCodeSelector
  {
    private QrCodeSelectionDialog _dialog;

    public QrCodeSelector()
    {
    }

    public QrCodeScanResult QrCodeSelection(List<QrCodeScanResult> result)
    {
      // Returns null when cancelled or when a selection dialog is already open. The modal dialog
      // blocks the caller until it closes. The window is asked on its own thread, since callers
      // may be workers.
      if (_dialog == null || !_dialog.Dispatcher.Invoke(() => _dialog.IsVisible))
      {
        return Application.Current.Dispatcher.Invoke(new System.Func<QrCodeScanResult>(() =>
        {
          _dialog = new QrCodeSelectionDialog(result);
          if (_dialog.ShowDialog() == true)
            return _dialog.SelectedQrCode;

          return null;
        }));
      }

      return null;
    }
  }
}
