/*
 * Lets the user pick a Mandant definition file (mandant.xml or SFBINI.DAT) in a file dialog and
 * returns the folder containing it through the out parameter, or null when the dialog is
 * cancelled.
 */
using System.IO;
using Microsoft.Win32;
using Welbevik.Archivar.UI.Models;

namespace Welbevik.Archivar.UI.UIServices
{
    public class DefaultMandantSelector : IMandantSelector
    {
        public void Start(string initialDirectory, out string directory)
        {
            directory = null;

            var dialog = new OpenFileDialog()
            {
                Title = "Mandant öffnen...",
                DefaultExt = "mandant.xml",
                Filter = "Mandanten|mandant.xml;SFBINI.DAT",
                CheckFileExists = true,
                InitialDirectory = initialDirectory
            };

            var response = dialog.ShowDialog();
            if (response.HasValue && response.Value == true)
            {
                // Only the folder is returned, so either accepted file name in the same folder
                // gives the same result.
                directory = Path.GetDirectoryName(dialog.FileName);
            }
        }
    }
}
