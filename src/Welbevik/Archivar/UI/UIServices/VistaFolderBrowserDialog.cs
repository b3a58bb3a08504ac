namespace Welbevik.Archivar.UI.UIServices
{
  using Microsoft.Win32;

  /// <summary>
  /// Folder picker over WPF's OpenFolderDialog.
  /// </summary>
  public class VistaFolderBrowserDialog
  {
    public bool Multiselect { get; set; }
    public bool AllowNonStoragePlaces { get; set; }
    public string SelectedPath { get; set; }

    public bool ShowDialog()
    {
      // OpenFolderDialog offers only file-system folders, which is what AllowNonStoragePlaces = false asks for.
      var dialog = new OpenFolderDialog { Multiselect = Multiselect, InitialDirectory = SelectedPath };
      if (dialog.ShowDialog() != true)
        return false;
      SelectedPath = dialog.FolderName;
      return true;
    }
  }
}
