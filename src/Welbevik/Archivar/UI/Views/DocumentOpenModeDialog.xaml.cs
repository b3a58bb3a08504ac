/*
 * Asks whether to open the original document or a copy, with the option named by
 * preferDocumentCopy checked at the start. The confirm button sets DialogResult to true, and
 * CreateCopy then reports the choice.
 */
using System.Windows;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace Welbevik.Archivar.UI.Views
{
    public partial class DocumentOpenModeDialog : MetroWindow
    {      

        public DocumentOpenModeDialog(bool multiselect, bool preferDocumentCopy)
        {
            Multiselect = multiselect;
            InitializeComponent();
            if (preferDocumentCopy)
                copyOption.IsChecked = true;
            else
                originalOption.IsChecked = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public bool Multiselect { get; }

        /// <summary>
        /// An unchecked or indeterminate copy option counts as false.
        /// </summary>
        public bool CreateCopy => this.copyOption.IsChecked.GetValueOrDefault();

    }
}
