/*
 * Static counterpart of the Mandant picker for license files: shows a file dialog filtered to
 * *.lic and returns the full chosen path through the out parameter, or null when the dialog is
 * cancelled or closed.
 */
using Microsoft.Win32;
using System.Windows;

namespace Welbevik.Archivar.UI.UIServices
{
    public class LicenseSelector
    {
        public static void Start(string initialDirectory, out string licenseFile)
        {
            licenseFile = null;

            var dialog = new OpenFileDialog()
            {
                Title = "Lizenz öffnen...",
                Filter = "Archivar Lizenz|*.lic",
                CheckFileExists = true,
                InitialDirectory = initialDirectory
            };

            var response = dialog.ShowDialog();
            if (response.HasValue && response.Value == true)
            {
                licenseFile = dialog.FileName;
            }
        }
    }
}
