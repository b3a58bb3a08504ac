namespace Welbevik.Archivar.UI.UIServices
{
  using Welbevik.Archivar.Pdf;
  using Welbevik.Archivar.Services;
  using Welbevik.Archivar.Settings;
  using Welbevik.Archivar.UI.Models;
  using Welbevik.Archivar.UI.Views;
  using System;
  using System.Windows;

  public class OcrProgressDialog : IOcrProgressDialog
  {
    private readonly IOCRProcessing _ocrProcessing;
    private readonly IDocumentsSelector _documentsSelector;
    private readonly IMandantSelector _mandantSelector;
    private readonly ISettings _settings;
    private Views.OcrProgressDialog _dialog;

    public OcrProgressDialog(
      IOCRProcessing ocrProcessing, 
      IDocumentsSelector documentsSelector,
      IMandantSelector mandantSelector, 
      ISettings settings)
    {
      _ocrProcessing = ocrProcessing ?? throw new ArgumentNullException();
      _documentsSelector = documentsSelector ?? throw new ArgumentNullException();
      _mandantSelector = mandantSelector ?? throw new ArgumentNullException();
      _settings = settings ?? throw new ArgumentNullException();
    }

    public void ProcessOcr(string mandantPath)
    {
      // Only one progress window at a time. A call made while it is visible is ignored, including
      // its mandantPath. The window is asked on its own thread, since callers may be workers.
      if (_dialog == null || !_dialog.Dispatcher.Invoke(() => _dialog.IsVisible))
      {
        // The window is created on the UI thread. Show is non-modal, so Invoke returns without
        // waiting for the text recognition to finish.
        Application.Current.Dispatcher.Invoke(() =>
        {
          _dialog = new Views.OcrProgressDialog(_documentsSelector, _ocrProcessing, _mandantSelector, _settings, mandantPath);
          _dialog.Show();
        });
      }
    }
  }
}
