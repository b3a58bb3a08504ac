using System.Windows.Controls;

namespace Welbevik.Archivar.UI.Views {
    /// <summary>
    /// Interaction logic for SectionOCRView.xaml
    /// </summary>
    public partial class SectionOCRView : UserControl {
        public SectionOCRView() {
            InitializeComponent();
        }
    }
}
