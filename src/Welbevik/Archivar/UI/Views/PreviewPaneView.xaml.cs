/*
 * Code-behind for a WPF user control; the constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welbevik.Archivar.UI.Views
{
    /// <summary>
    /// Interaktionslogik für PreviewPaneView.xaml
    /// </summary>
    public partial class PreviewPaneView : UserControl
    {
        public PreviewPaneView()
        {
            // Fields for elements named in the XAML stay null until this call builds the tree.
            InitializeComponent();
        }

    }
}
