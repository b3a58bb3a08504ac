/*
 * Code-behind for a user control that opens the action button's context menu on a normal click,
 * next to its XAML layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace Welbevik.Archivar.UI.Views {
    /// <summary>
    /// Interaction logic for SectionPelriroView.xaml
    /// </summary>
    public partial class SectionPelriroView : UserControl {
        public SectionPelriroView() {
            InitializeComponent();
        }

      private void ActionButton_Click(object sender, RoutedEventArgs e) {
            ActionButton.ContextMenu.Visibility = Visibility.Visible;
            // A left click does not open a ContextMenu by itself, so PlacementTarget is set before
            // IsOpen to anchor the menu to the clicked button.
            ActionButton.ContextMenu.PlacementTarget = sender as Button;
            ActionButton.ContextMenu.IsOpen = true;
        }
    }
}
