/*
 * Wraps the standard file and folder dialogs used to pick PDFs to open, one XML configuration
 * file, PDFs for text recognition, or a folder. Start first gathers file paths, either from the
 * caller or from a multi-select dialog. It then settles the copy-or-original choice through a
 * DocumentOpenModeDialog or straight from the settings. Every picker swaps an empty or nonexistent
 * start directory for a fallback before showing itself.
 */
namespace Welbevik.Archivar.UI.UIServices
{
  using Welbevik.Archivar.Settings;
  using Welbevik.Archivar.UI.Models;
  using Welbevik.Archivar.UI.Views;
  using Microsoft.Win32;
  using System;
  using System.IO;

  public class ManualDocumentsSelector : IDocumentsSelector
  {
    private readonly ISettings _settings;

    public ManualDocumentsSelector(ISettings settings)
    {
      _settings = settings;
    }

    /// <summary>
    /// Returns null when no files end up selected or the open-mode dialog is not confirmed; paths
    /// passed in skip the picker and are not checked for existence here.
    /// </summary>
    public DocumentsSelectionResult Start(string initialDirectory, string[] filesToOpen = null)
    {
      var result = new DocumentsSelectionResult();

      // first select documents to open...
      if (filesToOpen == null || filesToOpen.Length == 0)
      {
        result.Files = ShowMultiFileSelectionDialog(initialDirectory);
      }
      else
      {
        result.Files = filesToOpen;
      }

      // nothing selected? Cancel operation
      if (result.Files == null || result.Files.Length == 0) 
        return null;

      // second question: open copy or original?
      // only if the open mode dialog is enabled in the settings
      if (_settings.ShowDocumentOpenModeDialog)
      {
        var dialog = new DocumentOpenModeDialog(false, _settings.PreferDocumentCopy);
        var openCopyResult = dialog.ShowDialog();
        // ShowDialog yields a nullable bool, so both false and null count as a cancel.
        if (openCopyResult != true)
          return null;

        result.CreateCopy = dialog.CreateCopy;
      }
      else
      {
        // read from Settings
        result.CreateCopy = _settings.PreferDocumentCopy;
      }


      return result;
    }

    private string[] ShowMultiFileSelectionDialog(string initialDirectory)
    {
      // An empty string is passed instead of a blank or missing directory path.
      var openFileDialog1 = new OpenFileDialog
      {
        Title = "Dokumente öffnen...",
        DefaultExt = ".pdf",
        Filter = "PDF Datei (.pdf)|*.pdf",
        CheckFileExists = true,
        InitialDirectory = (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory)) ? "" : initialDirectory,
        Multiselect = true
      };

      if (openFileDialog1.ShowDialog() == true)
        return openFileDialog1.FileNames;

      // A null here is treated by Start as nothing selected.
      return null;
    }


    public string GetFileSelection(string initialDirectory)
    {
      var openFileDialog1 = new OpenFileDialog()
      {
        Title = "Archivar Konfigrationsdatei auswählen...",
        DefaultExt = ".xml",
        Filter = "XML-Datei (.xml)|*.xml",
        CheckFileExists = true,
        InitialDirectory = (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory)) ? "" : initialDirectory,
        Multiselect = false
      };

      if (openFileDialog1.ShowDialog() == true)
        return openFileDialog1.FileName;

      // Null on cancel, unlike GetFolderSelection, which returns an empty string.
      return null;
    }

    /// <summary>
    /// On cancel files stays an empty array rather than null; only the path is checked, not each
    /// file's existence.
    /// </summary>
    public void StartOcrFileSelection(string initialDirectory, out string[] files)
    {
      files = new string[0];

      // first select documents to open...
      var openFileDialog1 = new OpenFileDialog
      {
        Title = "Dokumente für die Texterkennung auswählen...",
        DefaultExt = ".pdf",
        Filter = "PDF Datei (.pdf)|*.pdf",
        CheckPathExists = true,
        InitialDirectory = (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory)) ? "" : initialDirectory,
        Multiselect = true
      };

      if (openFileDialog1.ShowDialog() == true)
      {
        files = openFileDialog1.FileNames;
      }
    }
    public string GetFolderSelection(string initialDirectory)
    {
      VistaFolderBrowserDialog browserDialog = new VistaFolderBrowserDialog();
      browserDialog.Multiselect = false;
      browserDialog.AllowNonStoragePlaces = false;
      var selectedPath = (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory)) ? null : initialDirectory;
      // Falls back to the MyComputer special folder when the given directory is blank or missing.
      if(selectedPath==null)
          selectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
      browserDialog.SelectedPath = selectedPath;

      if (browserDialog.ShowDialog())
        return browserDialog.SelectedPath;

      // An empty string signals cancellation to callers.
      return string.Empty;
    }
  }
}
