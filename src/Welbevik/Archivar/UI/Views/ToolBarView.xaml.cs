using System.Windows.Controls;

namespace Welbevik.Archivar.UI.Views {
    /// <summary>
    /// Interaction logic for ToolBarView.xaml
    /// </summary>
    public partial class ToolBarView : UserControl {
        /// <summary>
        /// Hosts the toolbar sections; the constructor only loads the XAML markup.
        /// </summary>
        public ToolBarView() {
            InitializeComponent();
        }
    }
}
